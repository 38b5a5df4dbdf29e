/*
 * An auth status enum whose default 0 is INVALID, and an interface for objects with a settable
 * authentication context, which IIxraVoConnection inherits.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security.Principal;

namespace PrireFen.IxraVo
{
	public enum IxraVoAuthStatusEnum
	{
		INVALID, CONTINUE, SUCCESS, FAILURE
	}

	public interface IIxraVoSecurable
	{
		IIxraVoAuthenticationContext AuthenticationContext { get; set; }
	}
}
