/*
 * Event data that pairs an ID with a message; the setter can replace the message after
 * construction.
 */
namespace PrireFen.IxraVo
{
    public class IxraVoReadEventArgs : IxraVoEventArgs {

        protected IIxraVoMessage m_message;

        public IxraVoReadEventArgs(IxraVoID id_, IIxraVoMessage message_) : base(id_) {

            m_message = message_;
        }

        public IIxraVoMessage Message { get { return m_message; } set { m_message = value; } }


    }
}
