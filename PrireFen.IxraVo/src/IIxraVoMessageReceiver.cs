/*
 * Splits messaging into a receiver, a transmitter and a protocol-bound transmitter that does both.
 * Each offers a synchronous call with a millisecond timeout and a Begin/End pair, and the receiver
 * and the protocol-bound transmitter can also create an empty message.
 */
using System;

namespace PrireFen.IxraVo
{
	public interface IIxraVoMessageReceiver
	{
		int SyncRead(IIxraVoMessage message_, int timeoutMilliSeconds_);
		IAsyncResult BeginRead(IIxraVoMessage message_, 
			AsyncCallback cb_,object state_);
		int EndRead(IAsyncResult ar_);

		IIxraVoMessage CreateEmptyMessage();
	}

	public interface IIxraVoMessageTransmitter
	{
		int SyncSend(IIxraVoMessage message_, int timeoutMilliSeconds_);
		IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndSend(IAsyncResult ar_);
	}

	public interface IIxraVoProtocolMessageTransmitter
	{
		int SyncSend(IIxraVoMessage message_, int timeOutMilliseconds_);
		IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndSend(IAsyncResult res_);

		int SyncRead(IIxraVoMessage message_, int timeOutMilliseconds_);
		IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndRead(IAsyncResult res_);

		IIxraVoProtocol Protocol { get; set; }

		IIxraVoMessage CreateEmptyMessage();
	}
}
