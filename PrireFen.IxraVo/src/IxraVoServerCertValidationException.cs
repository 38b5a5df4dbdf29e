/*
 * Pairs a certificate-validation failure reason with an exception's message and optional inner
 * exception, exposing the reason read-only through Reasons.
 */
using System;

namespace PrireFen.IxraVo {
    public class IxraVoServerCertValidationException : Exception {
        protected IxraVoServerCertValidationFailureEnum m_reason;


        /// <summary>
        /// Chains to the three-argument constructor with a null inner exception, so the reason is
        /// stored in one place.
        /// </summary>
        public IxraVoServerCertValidationException(IxraVoServerCertValidationFailureEnum reason_, string message_)
            : this(reason_, message_, null) {
        }

        public IxraVoServerCertValidationException(IxraVoServerCertValidationFailureEnum reason_, string message_, Exception inner_)
            : base(message_, inner_) {

            m_reason = reason_;
        }


        public IxraVoServerCertValidationFailureEnum Reasons {
            get {
                return m_reason;
            }
        }
    } // class IxraVoServerCertValidationException
} // ns
