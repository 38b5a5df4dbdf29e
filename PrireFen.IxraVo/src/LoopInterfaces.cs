/*
 * An event loop contract: Loop runs it, Quit stops it and OnLoopExit reports the exit. Callbacks
 * are handed to it through Invoke, DispatchCallback and InvokeLater forms, with or without state,
 * and timers fire at a time, after a delay or repeatedly.
 */
using System;
using System.Threading;

namespace PrireFen.IxraVo
{
	public interface IIxraVoLoop
	{
		void Loop();

		bool InvokeRequired { get; }
		
		object Invoke(Delegate method_, params object[] args_);
		void Invoke(IxraVoVoidVoidDelegate cb_);
		void InvokeWithState(IxraVoVoidObjectDelegate cb_, object state_);

		void DispatchCallback(Delegate method_, params object [] args_);
		void DispatchCallback(AsyncCallback cb_, IAsyncResult res_);
	
		void DispatchCallback(IxraVoVoidVoidDelegate cb_);
		void DispatchCallbackWithState(IxraVoVoidObjectDelegate cb_, object state_);
		void InvokeLater(Delegate method_, params object [] args_);
		void InvokeLater(IxraVoVoidVoidDelegate cb_);
		void InvokeLaterWithState(IxraVoVoidObjectDelegate cb_, object state_);
		
		void CompleteAsyncOperationSynchronously(IAsyncResult res_);
		void CompleteAsyncOperationSynchronously(IAsyncResult res_, int timeoutMillis_);

		bool IsRunning { get; }
		void Quit();
	    event IxraVoVoidObjectDelegate OnLoopExit;
		
		// Timers
		object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_);
		object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_, string tag_);
		object CallbackAfterDelay(long delayInMillis_, IxraVoTimerDelegate cb_);
		object CallbackAfterDelay(long delayInMillis_, IxraVoTimerDelegate cb_, string tag_);		
		object CallbackRepeatedly(long delayInMillis_, IxraVoTimerDelegate cb_);
		object CallbackRepeatedly(long delayInMillis_, IxraVoTimerDelegate cb_, string tag_);
	
		void SetCallbackTag(object id_, string tag_);

		void CancelCallback(object id_);
	}

	/// <summary>
	/// Adds GetThread, returning a Thread, to the loop contract.
	/// </summary>
	public interface IIxraVoLoopWithAffinity : IIxraVoLoop
	{
		Thread GetThread();
	}
}
