/*
 * Connects synchronously with a millisecond timeout or by a Begin/End pair; both forms yield an
 * end point.
 */
using System;
namespace PrireFen.IxraVo
{
	public interface IIxraVoConnector
	{
		IAsyncResult BeginConnect (AsyncCallback cb_, object state_);
		IIxraVoEndPoint EndConnect (IAsyncResult res_);
		IIxraVoEndPoint SyncConnect (int timeOutMilliseconds_);
		void Disconnect ();
		void Close ();
	}
}
