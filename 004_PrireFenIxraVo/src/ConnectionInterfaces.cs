using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	public class IxraVoSendDoneEventArgs : EventArgs
	{
		/// <summary>
		/// The fields are public and stay writable after construction, so a handler can change what
		/// later handlers see.
		/// </summary>
		public IxraVoSendDoneEventArgs(IxraVoID id_, bool isSent_, object context_)
		{
			ID = id_;
			// IsSent reports whether the send finished; Context carries back the state object
			// passed to the send call.
			IsSent = isSent_;
			Context = context_;
		}
		public IxraVoID ID;
		public bool IsSent;
		public object Context;
	}

	//------------------------------------------------------------------------------------------------------
	public class IxraVoReadEventArgs : EventArgs
	{
		public IxraVoReadEventArgs(IxraVoID id_, IIxraVoMessage message_)
		{
			ID = id_;
			Message = message_;
		}
		public IxraVoID ID;
		public IIxraVoMessage Message;
	}

	//------------------------------------------------------------------------------------------------------
	public class IxraVoTapEventArgs : EventArgs
	{
		/// <summary>
		/// Offset and Length mark the tapped slice of Bytes; a handler should read only that slice,
		/// not the whole array.
		/// </summary>
		public IxraVoTapEventArgs(IxraVoID id_, IxraVoTapTypeEnum tapType_, byte[] bytes_, int offset_, int length_)
		{
			ID = id_;
			TapType = tapType_;
			Bytes = bytes_;
			Offset = offset_;
			Length = length_;
		}
		public IxraVoID ID;
		public IxraVoTapTypeEnum TapType;
		public byte[] Bytes;
		public int Offset;
		public int Length;
	}

	//------------------------------------------------------------------------------------------------------
	// Interfaces begin
	//------------------------------------------------------------------------------------------------------
	public interface IIxraVoConnection : IIxraVoSecurable, IIxraVoConnectable2
	{
		event IxraVoReadDelegate OnRead;
		event IxraVoTapDelegate OnTap;
		event IxraVoSendDoneDelegate OnSendDone;
		
		/// <summary>
		/// Reparent moves the connection onto another loop, which then dispatches its callbacks.
		/// </summary>
		void Reparent(IIxraVoLoop loop_);

		int SyncRead(IIxraVoMessage message_, int timeOutMillis_);
		IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		int EndRead(IAsyncResult res_);

		void AsyncSend(IIxraVoMessage message_, object state_);
		void AsyncSend(byte[] message_, int size_, object state_);
		int SyncSend(IIxraVoMessage message_, int timeOutMillis_);
		int SyncSend(byte[] message_, int size_, int timeOutMillis_);
		IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, object state_);
		IAsyncResult BeginSend(byte[] message_, int size_, AsyncCallback cb_, object state_);
		int EndSend(IAsyncResult res_);

		/// <summary>
		/// Declared with new so a connection's Name can be set here even where an inherited
		/// interface declares it differently.
		/// </summary>
		new IxraVoID Name { get; set; }
		Socket Socket { get; }
		void EnableReading();
		void DisableReading();
		bool IsReadingEnabled { get; }
		
		/// <summary>
		/// Tapping switches the OnTap event on or off; each event reports whether the bytes were
		/// sent or read.
		/// </summary>
		bool Tapping { get; set; }

        IIxraVoProxy Proxy { get; set;}
	}

	public interface IIxraVoConnectionFactory
	{
		/// <summary>
		/// The factory returns the concrete TCP connection type, not the interface, so callers can
		/// reach TCP-only members.
		/// </summary>
		IxraVoTCPConnection Create(IIxraVoLoop loop_, IxraVoSocket socket_, IxraVoID name_);
	}

	public interface IIxraVoConnectionStatus
	{
		event IxraVoConnectionLayerStateDelegate OnState;
	}

	public interface IIxraVoTransportErrorStatus
	{
		event IxraVoConnectionLayerStateDelegate OnPipeBroken;
	}
}
