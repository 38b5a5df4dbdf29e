/*
 * Declares five delegates for accept, connection and server events, and a server with Start and
 * Stop that raises three of them: new connection, removed connection and error.
 */
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	public delegate void IxraVoAcceptDelegate(object sender_, IxraVoAcceptEventArgs args_);
	public delegate void IxraVoAcceptErrorDelegate(object sender_, IxraVoAcceptErrorEventArgs args_);
	public delegate void IxraVoNewConnectionDelegate(object sender_, IxraVoNewConnectionEventArgs args_);
	public delegate void IxraVoRemoveConnectionDelegate(object sender_, IxraVoRemoveConnectionEventArgs args_);
	public delegate void IxraVoServerErrorDelegate(object sender_, IxraVoServerErrorEventArgs args_);

	public interface IIxraVoServer
		{
		event IxraVoNewConnectionDelegate OnNewConnection;
		event IxraVoRemoveConnectionDelegate OnRemoveConnection;
		event IxraVoServerErrorDelegate OnError;
	
		void Start();
		void Stop();
	}
}
