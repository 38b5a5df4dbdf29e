/*
 * An IxraVoHttpException subtype whose constructors pass the message, and optionally an inner
 * exception, straight to the base.
 */
using System;

namespace PrireFen.IxraVo
{
    public class IxraVoHttpTimeoutException : IxraVoHttpException
    {
        public IxraVoHttpTimeoutException (string msg_) : base(msg_)
        {

        }

        public IxraVoHttpTimeoutException (string msg_, Exception inner_) 
            : base (msg_, inner_)
        {

        }

        public override string ToString()
        {
            // Only the message appears here, so the inner exception and stack trace are left out
            // of this string.
            return "[IxraVoHttpTimeoutException: msg = " + Message + "]";
        }
    }
}
