/*
 * Records why a server certificate failed validation. Each failure reason is combined into one
 * flag value with OR, and a matching sentence is appended to a running text log. A static table
 * maps each reason to a fixed sentence, filled once by the static constructor. Callers add
 * failures, then read InError, Reasons or Message, or call RaiseException to throw if anything was
 * recorded. Clear resets both the flags and the text so the object can be reused.
 */
using System;
using System.Collections;
using System.Text;
using System.Security;
using System.Security.Principal;
using System.Security.Claims;

namespace PrireFen.IxraVo {
    public class IxraVoServerCertValidationStatus {
        // Members
        protected IxraVoServerCertValidationFailureEnum m_reasons;
        /// <summary>
        /// Gets one newline-terminated line per recorded failure. Clear replaces it with a new
        /// builder rather than emptying it.
        /// </summary>
        protected StringBuilder m_messages;
        /// <summary>
        /// Shared by all instances and keyed by single reason values. A reason with no entry looks
        /// up as null, which Append treats as nothing, so only the caller's detail text is written.
        /// </summary>
        static Hashtable messages =
            new Hashtable();
        static IxraVoServerCertValidationStatus() {
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.UNTRUSTED_DOMAIN] =
                "Specified hostname is not in a trusted domain.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.ISSUER_NOT_RECOGNIZED] =
                "The issuer of the server certificate is not a CA "
                + "certificate trusted by this application.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.ISSUER_SIGNATURE_INVALID] =
                "The issuer's signature on the server certificate could not be verified.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.REVOKED] =
                "The server certificate has been revoked and cannot be trusted.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.EXPIRED_OR_NOT_YET_VALID] =
                "The server certificate has either expired or is not yet valid.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.ISSUER_DOES_NOT_MATCH_EXPECTED_TRUSTED_CA] =
                "The server certificate cannot be accepted. "
                + "It has not been signed by the expected root CA.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.COMMON_NAME_INVALID] =
                "Verification of the Common Name field of the "
                + "server certificate failed.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.NOT_FOR_SPECIFIED_HOST] =
                "The server certificate cannot be accepted. "
                + "It is not issued for host connected to";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.KEY_USAGE_INVALID] =
                "Verification of the Key Usage field of the "
                + "server certificate failed.";
            IxraVoServerCertValidationStatus.messages[
                IxraVoServerCertValidationFailureEnum.APPLICATION_DEFINED_FAILURE] =
                "Application defined validation failed.";
        }
        // Constructors
        public IxraVoServerCertValidationStatus() {
            // Clear must run here so the builder exists before the first failure is added.
            Clear();
        }
        // Properties
        public bool InError {
            get {
                // True as soon as any reason has been ORed in.
                return m_reasons != IxraVoServerCertValidationFailureEnum.NONE;
            }
        }
        // Methods
        public void AddVerificationFailure(
            IxraVoServerCertValidationFailureEnum reason_) {
            AddVerificationFailure(reason_, null);
        }
        public void AddVerificationFailure(
            IxraVoServerCertValidationFailureEnum reason_, string message_) {
            // Adding the same reason twice leaves the flags unchanged but appends its sentence a
            // second time.
            m_reasons |= reason_;
            m_messages.Append(messages[reason_]);
            if (message_ != null) {
                // For example, REVOKED with detail "serial 12" yields "The server certificate has
                // been revoked and cannot be trusted. serial 12" plus a newline.
                m_messages.Append(" ");
                m_messages.Append(message_);
            }
            m_messages.Append("\n");
        }
        public string Message {
            get {
                return m_messages.ToString();
            }
        }
        public void RaiseException() {
            if (InError == true) {
                // Does nothing when no failure is recorded. Otherwise the exception carries the
                // combined flags and every line logged so far, under a header.
                throw new IxraVoServerCertValidationException(m_reasons,
                    String.Format(
                        "Server authentication failed for the following reasons:\n{0}",
                        m_messages));
            }
        }
        public void Clear() {
            // Together with the new builder below, this returns the object to its freshly built
            // state.
            m_reasons = IxraVoServerCertValidationFailureEnum.NONE;
            m_messages = new StringBuilder();
        }
        public IxraVoServerCertValidationFailureEnum Reasons {
            get {
                return m_reasons;
            }
        }

    }
}
