using PrireFen.IxraVo;

namespace PrireFen.IxraVo
{
	public class IxraVoConnectionContextBase : IIxraVoServerConnectionContext
	{

		protected IxraVoTCPConnection m_connection;
		
		
		/// <summary>
		/// A null connection is stored as is; ID and EnableReading then throw
		/// NullReferenceException.
		/// </summary>
		public IxraVoConnectionContextBase(IxraVoTCPConnection connection_)
		{
			m_connection = connection_;
		}
		
		public IxraVoTCPConnection Connection
		{
			get
			{
				IxraVoTCPConnection res = m_connection;
				return res;
			}
		}	
		
		public IIxraVoConnectable2 Connectable
		{
			get
			{
				IIxraVoConnectable2 res = m_connection;
				return res;
			}
		}
		
		public IxraVoID ID
		{
			get
			{
				// The identity is the connection's Name.
				IxraVoID res = m_connection.Name;
				return res;
			}
		}
		
		public void EnableReading()
		{
			m_connection.EnableReading();
		}
		
		
	}			
	
	
}
