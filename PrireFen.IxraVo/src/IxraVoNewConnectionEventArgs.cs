/*
 * Event data carrying, besides the base ID, the ID and layer of a new connection, both fixed in
 * the constructor and read-only afterwards.
 */
namespace PrireFen.IxraVo {
	public class IxraVoNewConnectionEventArgs : IxraVoEventArgs {
		IxraVoID m_connId;
		IIxraVoLayer m_connection;

		public IxraVoNewConnectionEventArgs(IxraVoID id_, IxraVoID connId_, IIxraVoLayer connection_)
			: base(id_) {
			m_connId = connId_;
			m_connection = connection_;
		}

		public IxraVoID ConnectionID {
			get {
				return m_connId;
			}
		}

		public IIxraVoLayer Connection {
			get {
				return m_connection;
			}
		}
	}

}
