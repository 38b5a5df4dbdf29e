/*
 * Exposes one TCP connection as a server connection context, with its identifier, connectable view
 * and reading control all forwarded to that same connection.
 */
using PrireFen.IxraVo;

namespace PrireFen.IxraVo
{
	public class IxraVoConnectionContextBase : IIxraVoServerConnectionContext
	{

		protected IxraVoTCPConnection m_connection;
		
		
		public IxraVoConnectionContextBase(IxraVoTCPConnection connection_)
		{
			m_connection = connection_;
		}
		
		public IxraVoTCPConnection Connection
		{
			get
			{
				return m_connection;
			}
		}	
		
		public IIxraVoConnectable2 Connectable
		{
			get
			{
				return m_connection;
			}
		}
		
		public IxraVoID ID
		{
			get
			{
				// The context's ID is the connection's Name.
				return m_connection.Name;
			}
		}
		
		public void EnableReading()
		{
			m_connection.EnableReading();
		}
		
		
	}			
	
	
}
