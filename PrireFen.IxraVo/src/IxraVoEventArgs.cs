using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoEventArgs.
	/// </summary>
	public class IxraVoEventArgs : EventArgs
	{
        /// <summary>
        /// ID of the connection for which the event is fired
        /// </summary>
        protected IxraVoID m_id;

        /// <summary>
        /// Public Constructor.
        /// </summary>
        public IxraVoEventArgs(IxraVoID id_)
        {
            // The ID identifies the connection that fired the event, and it can be changed later
            // through the property.
            m_id = id_;
        }
        /// <summary>
        /// Public access to the ID of the connection to which
        /// the event pertains
        /// </summary>
        public IxraVoID ID 
        {
            get 
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
		
	}
}
