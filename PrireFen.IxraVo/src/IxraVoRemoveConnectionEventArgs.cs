/*
 * Event data for a connection being removed. Besides the event id passed to the base, it carries
 * the connection's id and its layer object, both read-only.
 */
namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoRemoveConnectionEventArgs.
	/// </summary>
	public class IxraVoRemoveConnectionEventArgs : IxraVoEventArgs
	{
		private IxraVoID m_conn_id;
		private IIxraVoLayer m_conn;

		public IxraVoRemoveConnectionEventArgs(IxraVoID id_, IxraVoID connId_, IIxraVoLayer connection_) : base(id_)
		{
			m_conn_id = connId_;
			m_conn = connection_;
		}

		public IxraVoID ConnectionID
		{
			get
			{
				return m_conn_id;
			}
		}
		public IIxraVoLayer Connection
		{
			get
			{
				return m_conn;
			}
		}
	}
}
