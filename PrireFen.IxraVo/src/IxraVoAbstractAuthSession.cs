/*
 * Holds what an authentication session knows about its peer: name, user ID and host can be set
 * from outside, while the auth context can only be read here and is left for derived classes to
 * assign.
 */
namespace PrireFen.IxraVo
{
    public abstract class IxraVoAbstractAuthSession {

        protected string m_peerName;
        protected string m_peerUserId;
        protected string m_peerHost;
        protected IxraVoAuthContext m_authContext;

        public IxraVoAbstractAuthSession() {}
    
        public virtual string PeerName { 
            get { return m_peerName; } 
            set { m_peerName = value; } 
        }

        public virtual string PeerUserID { 
            get { return m_peerUserId; } 
            set { m_peerUserId = value; } 
        }

        public virtual string PeerHost { 
            get { return m_peerHost; } 
            set { m_peerHost = value; } 
        }

        public virtual IxraVoAuthContext AuthContext { 
            get { return m_authContext; } 
        }
        
        /// <summary>
        /// A derived class takes the incoming token and reports its reply token and any error text
        /// through the out parameters.
        /// </summary>
        public abstract bool InitiateSession(
            IxraVoAuthToken authToken_, 
            out IxraVoAuthToken outputToken_, 
            out string errorMsg_
        );
    }
}
