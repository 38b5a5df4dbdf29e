/*
 * Implements the anonymous authentication mechanism. Tokens are passed through as their plain
 * string form, and each call to CreateAuthSession returns a new anonymous session.
 */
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

		/// <summary>
		/// Encoding adds nothing: the token's own String is returned, and DecodeToken just wraps a
		/// string in a new token.
		/// </summary>
		public string EncodeToken(IxraVoAuthToken token_)
		{
			return token_.String;
		}

		public IxraVoAuthToken DecodeToken(string token_)
		{
			return new IxraVoAuthToken(token_);
		}

		public IxraVoAbstractAuthSession CreateAuthSession()
		{
			// Each handshake gets its own session.
			return new IxraVoAnonymousAuthSession();
		}

		public IIxraVoAuthProperties AuthProperties
		{
			get
			{ 
				// No properties are offered. Reads give null and writes throw
				// NotImplementedException, so callers must check for null.
				return null;
			}

			set
			{
                throw new NotImplementedException("AuthProperties is not implemented by IxraVoAnonymousAuthMechanism");
			}
		}
	}
}
