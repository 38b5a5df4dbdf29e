/*
 * Event data for a connection error. It carries the error kind and the exception behind it, and
 * the base event args hold the ID and state object. Both values can be replaced after construction
 * through their setters.
 */
using System;

namespace PrireFen.IxraVo {
    public class IxraVoErrorEventArgs : IxraVoStateObjectEventArgs {
        /** Contains the type of error encountered */
        protected IxraVoConnectionErrorEnum m_error;
        protected Exception m_exception;
        public IxraVoErrorEventArgs(IxraVoID id_, IxraVoConnectionErrorEnum error_, Exception exception_, Object state_) : base(id_, state_) {
            m_error = error_;
            m_exception = exception_;
        }
        public IxraVoConnectionErrorEnum Error {
            get {
                return m_error;
            }
            set {
                m_error = value;
            }
        }
        public Exception Exception {
            get {
                return m_exception;
            }
            set {
                m_exception = value;
            }
        }
    }
}
