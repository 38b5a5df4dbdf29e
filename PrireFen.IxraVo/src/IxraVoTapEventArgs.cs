/*
 * Event data for a tapped message: a remote address, the message and a Boolean Read flag, all
 * passed to the constructor and all still writable afterwards through their properties.
 */
using System;

namespace PrireFen.IxraVo {
	public class IxraVoTapEventArgs : IxraVoEventArgs {
		IIxraVoAddress m_remoteAddress;
		IIxraVoMessage m_data;
		Boolean m_read;

		public IxraVoTapEventArgs(IxraVoID id_, IIxraVoAddress remoteAddress_, 
			IIxraVoMessage data_, Boolean read_)
			: base(id_) {
			m_remoteAddress = remoteAddress_;
			m_data = data_;
			m_read = read_;
		}

		public IIxraVoAddress RemoteAddress {
			get {
				return m_remoteAddress;
			}
			set {
				m_remoteAddress = value;
			}
		}

		public IIxraVoMessage Data {
			get {
				return m_data;
			}
			set {
				m_data = value;
			}
		}
		        
		public bool Read {
			get {
				return m_read;
			}
			set {
				m_read = value;
			}
		}
	}

}
