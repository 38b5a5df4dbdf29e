/*
 * Defines the event arguments for tapped bytes and the connection contracts that use them.
 * IIxraVoConnection joins security and connecting with message and raw-byte reads and sends in
 * synchronous, Begin/End and fire-and-forget forms, plus events, a reading switch and a tapping
 * switch. A factory builds a TCP connection from a loop, socket and name, and two small interfaces
 * report layer state and broken pipes through the same layer-state delegate.
 */
using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	public class IxraVoTapLayerEventArgs : EventArgs
	{
		/// <summary>
		/// Offset and Length mark the tapped slice of Bytes; a handler should read only that slice,
		/// not the whole array. RemoteAddress is the end point the bytes went to or came from.
		/// </summary>
		public IxraVoTapLayerEventArgs(IxraVoID id_, IIxraVoEndPoint remoteAddress_, byte[] bytes_, int offset_, int length_, IxraVoTapTypeEnum tapType_)
		{
			ID = id_;
			RemoteAddress = remoteAddress_;
			TapType = tapType_;
			Bytes = bytes_;
			Offset = offset_;
			Length = length_;
		}
		public IxraVoID ID;
		public IIxraVoEndPoint RemoteAddress;
		public IxraVoTapTypeEnum TapType;
		public byte[] Bytes;
		public int Offset;
		public int Length;

		/// <summary>
		/// A copy of the tapped slice only.
		/// </summary>
		public byte[] Data
		{
			get
			{
				// Each get allocates a fresh array, so Offset 4 and Length 3 copy Bytes[4] through
				// Bytes[6] into a new 3-byte array; a slice running past the end of Bytes makes
				// Array.Copy throw.
				byte[] data = new byte[Length];
				Array.Copy(Bytes, Offset, data, 0, Length);
				return data;
			}
		}
	}

	//------------------------------------------------------------------------------------------------------
	// Interfaces begin
	//------------------------------------------------------------------------------------------------------
	public interface IIxraVoConnection : IIxraVoSecurable, IIxraVoConnectable2
	{
		event IxraVoReadDelegate OnRead;
		event IxraVoTapDelegate OnTap;
		event IxraVoSendDoneDelegate OnSendDone;
		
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
		/// The new modifier hides any Name inherited through the base interfaces, so a call made
		/// through IIxraVoConnection binds to this IxraVoID-typed one.
		/// </summary>
		new IxraVoID Name { get; set; }
		Socket Socket { get; }
		void EnableReading();
		void DisableReading();
		bool IsReadingEnabled { get; }
		
		bool Tapping { get; set; }

        IIxraVoProxy Proxy { get; set;}
	}

	public interface IIxraVoConnectionFactory
	{
		IxraVoTCPConnection Create(IIxraVoLoop loop_, IxraVoSocket socket_, IxraVoID name_);
	}

	public interface IIxraVoConnectionStatus
	{
		event IxraVoConnectionLayerStateDelegate OnState;
		IxraVoConnectionLayerStateEnum State { get; }
	}

	public interface IIxraVoTransportErrorStatus
	{
		event IxraVoConnectionLayerStateDelegate OnPipeBroken;
	}
}
