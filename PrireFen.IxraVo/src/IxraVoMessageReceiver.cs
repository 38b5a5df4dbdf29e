using System;
using System.Runtime.CompilerServices;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Read-side twin of IxraVoMessageTransmitter: reads bytes from the stream below into a buffer
	/// and lets the inbound protocol cut them into messages. Bytes left over after a message stay
	/// for the next read. A read of zero bytes or a broken pipe is reported through OnPipeBroken.
	/// </summary>
	public class IxraVoMessageReceiver : IxraVoAbstractLayer, IIxraVoMessageReceiver, IIxraVoTransportErrorStatus, IIxraVoControllableLayer
	{
		private IxraVoConnectionLayerStateDelegate m_onPipeBroken;

		public event IxraVoConnectionLayerStateDelegate OnPipeBroken
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_onPipeBroken += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_onPipeBroken -= value;
			}
		}

		/// <summary>
		/// The inbound protocol that turns buffered bytes into messages.
		/// </summary>
		protected IIxraVoInboundProtocol m_protocol;
		protected IxraVoAbstractStream m_stream;
		protected IIxraVoLayer m_headOfChain;
		protected AsyncCallback m_doneRead;
		/// <summary>
		/// Bytes read and not yet taken by a message. A protocol may adopt the array of a message
		/// it cuts, so after each message the rest moves to a new buffer instead of being compacted
		/// over the adopted bytes.
		/// </summary>
		protected IxraVoBuffer m_buffer;
		/// <summary>
		/// The read waiting for bytes from the stream, or null. One read runs at a time.
		/// </summary>
		protected ReadOperation m_pendingOp;

		public IxraVoMessageReceiver(IIxraVoInboundProtocol protocol_) : base()
		{
			m_protocol = protocol_;
			m_buffer = new IxraVoBuffer();
			m_doneRead = new AsyncCallback(DoneRead);
		}

		protected override IxraVoAbstractLayer CloneAbstractLayer()
		{
			// The clone shares the protocol, as the transmitter's clone does.
			return new IxraVoMessageReceiver(m_protocol);
		}

		protected override void ConfigureLayer(IxraVoLayerConfig config_)
		{
			m_headOfChain = config_.HeadOfChain;
		}

		public IIxraVoInboundProtocol Protocol
		{
			get
			{
				return m_protocol;
			}
			set
			{
				m_protocol = value;
			}
		}

		[IxraVoLayerDependency]
		public IIxraVoIOStreamProvider StreamProvider
		{
			set
			{
				m_stream = value.Stream;
			}
		}

		public IIxraVoMessage CreateEmptyMessage()
		{
			return m_protocol.GetNewMessage();
		}

		/// <summary>
		/// A new connection starts without bytes left from the previous one, unless a read has
		/// already begun filling the buffer.
		/// </summary>
		public void Initialize()
		{
			lock (this)
			{
				if (m_pendingOp == null)
				{
					m_buffer = new IxraVoBuffer();
				}
			}
		}

		/// <summary>
		/// Fails the read in progress, so whoever waits on it is released, and drops the bytes
		/// buffered so far.
		/// </summary>
		public void Cleanup()
		{
			ReadOperation op;
			lock (this)
			{
				op = m_pendingOp;
				m_pendingOp = null;
				m_buffer = new IxraVoBuffer();
			}
			if (op != null)
			{
				op.Exception = new IxraVoBrokenPipeException(m_id, "IxraVoMessageReceiver stopped reading");
				op.OperationDoneNotifyUser();
			}
		}

		public IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_)
		{
			ReadOperation op = new ReadOperation(message_, cb_, state_);
			bool done;
			try
			{
				// A message may already be complete in the bytes left by the previous read.
				lock (this)
				{
					done = DoEndRead(op);
					if (!done)
					{
						m_pendingOp = op;
						StartStreamRead(op);
					}
				}
			}
			catch (Exception e)
			{
				lock (this)
				{
					m_pendingOp = null;
				}
				op.Exception = e;
				done = true;
			}
			if (done)
			{
				op.OperationDoneNotifyUser();
			}
			return op;
		}

		/// <summary>
		/// Lets the protocol take one message out of the buffer into the operation's message.
		/// Returns false when the buffer does not hold a whole message yet.
		/// </summary>
		protected bool DoEndRead(ReadOperation op_)
		{
			int byteCount;
			if (!m_protocol.ProcessBuffer(m_buffer, op_.m_message, out byteCount))
			{
				return false;
			}
			op_.Result = byteCount;

			IxraVoBuffer rest = new IxraVoBuffer();
			rest.Store(m_buffer.GetBytes(), m_buffer.ReadOffset, m_buffer.Size);
			m_buffer = rest;
			return true;
		}

		protected void StartStreamRead(ReadOperation op_)
		{
			m_buffer.EnsureCapacity(IxraVoBuffer.MaxReadSize);
			m_stream.BeginRead(m_buffer.GetBytes(), m_buffer.WriteOffset, IxraVoBuffer.MaxReadSize, m_doneRead, op_);
		}

		protected void DoneRead(IAsyncResult res_)
		{
			ReadOperation op = (ReadOperation) res_.AsyncState;
			Exception error = null;
			bool brokenPipe = false;
			bool done = false;
			lock (this)
			{
				// A read that Cleanup has already failed is finished and its bytes are dropped.
				if (op != m_pendingOp)
				{
					return;
				}
				try
				{
					int numBytesRead = m_stream.EndRead(res_);
					if (numBytesRead == 0)
					{
						// The peer closed its side of the connection.
						brokenPipe = true;
						error = new IxraVoBrokenPipeException(m_id, "IxraVoMessageReceiver read 0 bytes");
					}
					else
					{
						m_buffer.BytesPutInBuffer(numBytesRead);
						done = DoEndRead(op);
						if (!done)
						{
							StartStreamRead(op);
						}
					}
				}
				catch (IxraVoBrokenPipeException e)
				{
					brokenPipe = true;
					error = e;
				}
				catch (Exception e)
				{
					error = e;
				}
				if (error != null)
				{
					op.Exception = error;
					m_buffer = new IxraVoBuffer();
					done = true;
				}
				if (done)
				{
					m_pendingOp = null;
				}
			}
			// The pending read fails before listeners hear of the broken pipe, so a reconnect they
			// start finds no read still pending and can start a new one.
			if (done)
			{
				op.OperationDoneNotifyUser();
			}
			if (brokenPipe)
			{
				NotifyDisconnectState();
			}
		}

		public int EndRead(IAsyncResult ar_)
		{
			ReadOperation op = (ReadOperation) ar_;
			op.EndOperation();
			return op.Result;
		}

		public int SyncRead(IIxraVoMessage message_, int timeoutMilliSeconds_)
		{
			ReadOperation op = (ReadOperation) BeginRead(message_, null, null);
			op.TryToEndOperation(timeoutMilliSeconds_);
			return op.Result;
		}

		protected void NotifyDisconnectState()
		{
			IxraVoConnectionLayerStateDelegate handler = m_onPipeBroken;
			if (handler != null)
			{
				handler(m_callAs, new IxraVoConnectionLayerEventArgs(IxraVoConnectionLayerStateEnum.DISCONNECTED, m_id, m_headOfChain));
			}
		}

		/// <summary>
		/// One read: the message it fills and, through Result, the byte count the protocol used.
		/// </summary>
		protected class ReadOperation : IxraVoIntAsyncOperation
		{
			public IIxraVoMessage m_message;

			public ReadOperation(IIxraVoMessage message_, AsyncCallback cb_, object state_)
				: base(cb_, state_)
			{
				m_message = message_;
			}
		}
	}
}
