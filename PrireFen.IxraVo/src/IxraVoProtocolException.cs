/*
 * A protocol error passed to the base with a null ID, together with a flag saying whether it is
 * fatal.
 */
namespace PrireFen.IxraVo
{

	public class IxraVoProtocolException : IxraVoException {

        protected bool m_isFatal;

        public IxraVoProtocolException(string message_, bool isFatal_) : base(null, message_) {
            m_isFatal = isFatal_;
        }

        public bool IsFatal { get { return m_isFatal; }}
	}
}
