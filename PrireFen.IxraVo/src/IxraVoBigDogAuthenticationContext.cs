namespace PrireFen.IxraVo {
	/// <summary>
	/// AuthToken and ClientLinkCookie are read and written under lock(this). UserName and Password
	/// are not locked. Arrays are stored and returned by reference, not copied.
	/// </summary>
	public class IxraVoBigDogAuthenticationContext : IIxraVoAuthenticationContext {
		protected byte[] m_authToken;
		protected byte[] m_clientLinkCookie;

		protected string m_userName;
		protected string m_password;

		public IxraVoBigDogAuthenticationContext(string userName_, string password_) {
			m_userName = userName_;
			m_password = password_;
		}

		public string UserName {
			get {
				return m_userName;
			}
			set {
				m_userName = value;
			}
		}
		public string Password {
			get {
				return m_password;
			}
			set {
				m_password = value;
			}
		}

		public byte[] AuthToken {
			get {
				lock (this) {
					return m_authToken;
				}
			}
			set {
				lock (this) {
					m_authToken = value;
				}
			}
		}

		/// <summary>
		/// Client set the root link chain cookie if any.
		/// If null: no cookie was sent by the client.
		/// </summary>
		public byte[] ClientLinkCookie {
			get {
				lock (this) {
					return m_clientLinkCookie;
				}
			}
			set {
				lock (this) {
					m_clientLinkCookie = value;
				}
			}
		}
	}

}
