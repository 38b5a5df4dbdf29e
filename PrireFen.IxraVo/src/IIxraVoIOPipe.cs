/*
 * A byte pipe read and written by buffer, offset and count, either through Begin/End pairs or
 * synchronously with a millisecond timeout; EndWrite returns nothing while EndRead and SyncRead
 * return an int.
 */
using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	public interface IIxraVoIOPipe
	{
		IAsyncResult BeginWrite(byte[] buffer_, int offset_, int count_, AsyncCallback cb_, object state_);
		void EndWrite(IAsyncResult res_);
		void SyncWrite(byte[] buffer_, int offset_, int count_, int timeoutMilliseconds_);
		IAsyncResult BeginRead(byte[] buffer_, int offset_, int count_, AsyncCallback cb_, object state_);
		int EndRead(IAsyncResult res_);
		int SyncRead(byte[] buffer_, int offset_, int count_, int timeoutMilliseconds_);
		void Close();
	}	
}
