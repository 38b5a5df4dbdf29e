/*
 * Passes the ID, message and inner exception straight to IxraVoException.
 */
using System;

namespace PrireFen.IxraVo
{
    public class IxraVoOperationFailedException : IxraVoException {

        public IxraVoOperationFailedException(
            IxraVoID id_, string message_, Exception inner_) : base(id_, message_, inner_) {}
    }
}
