/*
 * A message transport with read, send-done and error events, a reading switch, and read and send
 * calls in synchronous and Begin/End forms. AsyncSend returns no IAsyncResult, so among this
 * interface's members only the events can report when it finishes.
 */
using System;

namespace PrireFen.IxraVo
{
	public interface IIxraVoMessageTransport
	{
		event IxraVoReadDelegate OnRead;
		event IxraVoSendDoneDelegate OnSendDone;
		event IxraVoErrorDelegate OnError;

        bool ReadingEnabled { get; set;}

		int SyncSend(IIxraVoMessage message_, int timeout_);
		IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndSend(IAsyncResult res_);

		int SyncRead(IIxraVoMessage message_, int timeout_);
		IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndRead(IAsyncResult res_);

		void AsyncSend(IIxraVoMessage msg_, object state_);
	}
}
