using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoAnonymousAuthMechanism.
	/// </summary>
	public class IxraVoAnonymousAuthMechanism : IIxraVoAuthMechanism
	{
		// Constants

		public static readonly string MECH_NAME = "Anonymous";

		// Construction

		public IxraVoAnonymousAuthMechanism()
		{
		}

		//
		// IAuthMechasnim 
		//

		public string Name
		{
			get
			{
				return MECH_NAME;
			}
		}

		public string EncodeToken(IxraVoAuthToken token_)
		{
			// The anonymous mechanism applies no encoding; the token's string passes through
			// unchanged.
			string s = token_.String;
			return s;
		}

		public IxraVoAuthToken DecodeToken(string token_)
		{
			IxraVoAuthToken au = new IxraVoAuthToken(token_);
			return au;
		}

		public IxraVoAbstractAuthSession CreateAuthSession()
		{
			// Each handshake gets its own session.
			IxraVoAbstractAuthSession session = new IxraVoAnonymousAuthSession();
			return session;
		}

		public IIxraVoAuthProperties AuthProperties
		{
			get
			{ 
				// No auth properties exist for anonymous access, and setting them always throws.
				return null;
			}

			set
			{
                throw new NotImplementedException("AuthProperties is not implemented by IxraVoAnonymousAuthMechanism");
			}
		}
	}
}
