/*
 * Event data pairing the object that produced a server message with the read event args for the
 * data read. Both are fixed at construction and are read-only; the ID goes to the base event args.
 */
using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo {
    public class IxraVoServerMessageEventArgs : IxraVoEventArgs {
        private Object m_source;
        private IxraVoReadEventArgs m_readArgs;

        public IxraVoServerMessageEventArgs(IxraVoID id_, Object source_, IxraVoReadEventArgs readArgs_) : base(id_) { 
            m_source = source_;
            m_readArgs = readArgs_;
        }

        public Object Source {
            get {
                return m_source;
            }
        }

        public IxraVoReadEventArgs ReadArgs {
            get {
                return m_readArgs;
            }
        }
    }
}
