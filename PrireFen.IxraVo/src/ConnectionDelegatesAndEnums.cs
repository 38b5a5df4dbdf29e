/*
 * Declares the event signatures and state codes for connections. There are nine delegates, each
 * taking a sender and an event-args object, an error code enum, and two state enums: one for a
 * connection layer and one for the whole connection with its retry, proxy and encryption steps.
 * The three enums number their members from 1, so the default value 0 of each matches no named
 * member.
 */
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	// Delegates
	//------------------------------------------------------------------------------------------------------
	public delegate void IxraVoConnectDelegate(object sender_, IxraVoConnectEventArgs params_);
	public delegate void IxraVoDisconnectDelegate(object sender_, IxraVoDisconnectEventArgs params_);
	public delegate void IxraVoReadDelegate(object sender_, IxraVoReadEventArgs params_);
	public delegate void IxraVoSendDoneDelegate(object sender_, IxraVoSendDoneEventArgs params_);
	public delegate void IxraVoTapDelegate(object sender_, IxraVoTapEventArgs params_);
	public delegate void IxraVoErrorDelegate(object sender_, IxraVoErrorEventArgs error_);
	public delegate void IxraVoRetryDelegate(object sender_, IxraVoRetryEventArgs params_);
	public delegate void IxraVoStateDelegate(object sender_, IxraVoStateEventArgs state_);
	public delegate void IxraVoConnectionLayerStateDelegate(object sender_, IxraVoConnectionLayerEventArgs args_);

	//------------------------------------------------------------------------------------------------------
	// Enums
	//------------------------------------------------------------------------------------------------------
	public enum IxraVoConnectionErrorEnum
	{
		/// <summary>
		/// CONNECT_FAILED is 1 and each later member counts up, so WRITE_ERROR is 2 and NO_ERROR is
		/// 7; inserting a member above NO_ERROR shifts the number of every member after it.
		/// </summary>
		CONNECT_FAILED = 1,
		WRITE_ERROR,
		READ_ERROR,
		ADDRESS_ERROR,
		PROTOCOL_ERROR,
		SYSTEM_ERROR,
		NO_ERROR
	}

	public enum IxraVoConnectionLayerStateEnum
	{
		INVALID = 1,
		ESTABLISHING,
		ESTABLISHED,
		DISCONNECTED
	}

	public enum IxraVoConnectionStateEnum
	{
		INVALID = 1,
		CONNECTING,
		CONNECTING_FINISHED,
		CONNECTED,
		DISCONNECTED,
		FAILED_WILL_RETRY,
		RETRYING,
		RETRY_CANCELLED,
		PROXY_ESTABLISHED,
		ENCRYPTION_ESTABLISHED,
		ESTABLISHED,
		FAILED_TRANSIENT_RETRY,
		TRANSIENT_RETRY
	}
}
