/*
 * An HTTP exception subtype whose ToString shows only the message, leaving out the inner exception
 * and stack trace.
 */
using System;

namespace PrireFen.IxraVo {

public class IxraVoHttpAbortedException : IxraVoHttpException {
    public IxraVoHttpAbortedException(string msg_) : base(msg_) {
    }

    public IxraVoHttpAbortedException(string msg_, Exception inner_) : base(msg_, inner_) {
    }

    public override string ToString() {
        return "[IxraVoHttpAbortedException: msg = " + base.Message + "]";

    }
}
}
