/*
 * Event data for a finished send: the number of bytes sent, read back through Sent, plus the ID
 * and state object kept by the base event args.
 */
using System;
using PrireFen.Tools;

namespace PrireFen.IxraVo {
    public class IxraVoSendDoneEventArgs : IxraVoStateObjectEventArgs {
        protected Int32 m_bytesSent;
        public IxraVoSendDoneEventArgs(IxraVoID id_, Int32 bytesSent_, Object state_) : base(id_, state_) {
            m_bytesSent = bytesSent_;
        }
        public Int32 Sent {
            get {
                return m_bytesSent;
            }
        }
    }
}
