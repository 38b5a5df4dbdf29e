/*
 * Per-connection TCP steps: four BeginConnect overloads that add an address, a retry flag or both,
 * plus EndConnect and a next address to try. A handshake step returns the backwards-compatible
 * IxraVoEstablished, and another step handles connect errors.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	public interface IIxraVoTCPConnectionBehaviour
	{
		IAsyncResult BeginConnect(AsyncCallback cb_, object state_);
		IAsyncResult BeginConnect(bool doRetry_, AsyncCallback cb_, object state_);

		IAsyncResult BeginConnect(IIxraVoAddress address_, AsyncCallback cb_, object state_);
		IAsyncResult BeginConnect(IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_);

		void EndConnect(IAsyncResult res_);
		void PrepareForConnection();
		IPEndPoint NextAddressToTry();
		IxraVoEstablished Establish(IxraVoBuffer in_, out IxraVoBuffer out_);		
		void ErrorOnConnect(bool notify_, bool doRetry_);
		string InfoMessage();
	}
}
