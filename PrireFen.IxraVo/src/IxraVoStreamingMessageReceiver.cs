using System;
using System.Collections;
using System.Threading;


namespace PrireFen.IxraVo
{

public partial class IxraVoStreamingMessageReceiver : IxraVoAbstractLayer, IIxraVoMessageReceiver, IIxraVoTransportErrorStatus, IIxraVoControllableLayer
{
	/// <summary>
	/// Raised with state DISCONNECTED when a read returns zero bytes or throws
	/// IxraVoBrokenPipeException; handlers get m_callAs as sender.
	/// </summary>
	public event IxraVoConnectionLayerStateDelegate OnPipeBroken;
	protected int m_readingForMsgDone = 1;
	/// <summary>
	/// The inspector is kept so CloneAbstractLayer can build a new receiver with the same one.
	/// </summary>
	public IxraVoStreamingMessageReceiver(IIxraVoMessageFrameInspector inspector_)
	{
		m_inspector       = inspector_;

		Init();
	}

	protected override IxraVoAbstractLayer CloneAbstractLayer()
	{
		return new IxraVoStreamingMessageReceiver(m_inspector);
	}

	protected override void ConfigureLayer(IxraVoLayerConfig config_)
	{
		// Reset atomically so a chain reused by the server policy factory starts without a read in
		// progress.
		System.Threading.Interlocked.Exchange(ref m_readingForMsgDone, 1);
		m_headOfChain     = config_.HeadOfChain;
	}

	public IIxraVoMessage CreateEmptyMessage()
	{
		return new IxraVoStreamingInputMessage();
	}

	[IxraVoLayerDependency]
	public IIxraVoIOStreamProvider StreamProvider
	{
		set { m_stream = value.Stream; }
	}

	[IxraVoOptionalLayerDependency]
	public IIxraVoControllableLayer ControllableLayer
	{
		set { m_nextControllable = value; }
	}

	public void Initialize()
	{
		if (m_nextControllable != null)
		{
			m_nextControllable.Initialize();
		}
	}

	public void Cleanup()
	{
	}

	/// <summary>
	/// Requests are queued under lock, and AttemptADequeueRun decides when one is started, so
	/// callers may issue reads at any rate.
	/// </summary>
	public IAsyncResult BeginRead(IIxraVoMessage message_,
		AsyncCallback cb_, Object state_)
	{
		IxraVoStreamingMessageReceiverOperation op = new IxraVoStreamingMessageReceiverOperation(message_, cb_, state_);

		lock (m_readOpQueue)
		{
			m_readOpQueue.Enqueue(op);
		}
		AttemptADequeueRun();
		return op;
	}

	/// <summary>
	/// An operation completes its callback at most once; an error that arrives after it has been
	/// notified is stored on the message instead.
	/// </summary>
	private void NotifyError(IxraVoStreamingMessageReceiverOperation op_, Exception e_)
	{
		if (!op_.Notified)
		{
			op_.Exception = e_;
			op_.Notify();
			return;
		}

		op_.m_message.SetException(e_);
	}

	protected void DoneRead(IAsyncResult res_)
	{
		IxraVoStreamingMessageReceiverOperation op = (IxraVoStreamingMessageReceiverOperation) res_.AsyncState;

		try
		{
			int numBytesRead = m_stream.EndRead(res_);
			// Zero bytes means the peer closed the stream: listeners hear about the broken pipe
			// before the pending operation fails.
			if (numBytesRead == 0)
			{
				NotifyDisconnectState();
				NotifyError(op, new IxraVoBrokenPipeException(m_id, "IxraVoStreamingMessageReceiver read 0 bytes"));
				return;
			}

			// m_numBytes records only the first chunk read for this operation, and EndRead returns
			// it; later chunks do not change it.
			if (op.m_numBytes == -1)
				op.m_numBytes = numBytesRead;

			m_buffer.BytesPutInBuffer(numBytesRead);

			// DoEndRead returns false while the frame is still incomplete, so another read is
			// posted into the buffer at its write offset.
			if (!DoEndRead(op))
				m_stream.BeginRead(m_buffer.GetBytes(), m_buffer.WriteOffset, IxraVoBoundedBuffer.ReadSize, m_doneRead, op);

		}
		catch (IxraVoProtocolException e)
		{
			NotifyError(op, e);
		}
		catch (IxraVoBrokenPipeException ex)
		{
			NotifyDisconnectState();
			NotifyError(op, ex);
		}
		catch (Exception ex)
		{
			NotifyError(op, ex);
		}
	}

	public int EndRead(IAsyncResult res_)
	{
		IxraVoStreamingMessageReceiverOperation op = (IxraVoStreamingMessageReceiverOperation) res_;
		op.EndOperation();
		return op.m_numBytes; // holds IAsync's numBytesRead
	}

	/// <summary>
	/// Blocks up to timeout_ on a queued read; m_numBytes stays -1 if nothing has arrived.
	/// </summary>
	public int SyncRead(IIxraVoMessage msg_, int timeout_)
	{
		IxraVoStreamingMessageReceiverOperation res       = (IxraVoStreamingMessageReceiverOperation) BeginRead(msg_, null, null);
		res.TryToEndOperation(timeout_);
		return res.m_numBytes;
	}

	protected void Init()
	{
		m_readOpQueue = new Queue();
		m_doneRead    = new AsyncCallback(DoneRead);
		m_buffer      = new IxraVoBoundedBuffer(new byte[IxraVoBoundedBuffer.AllocSize], 0, 0);
	}

	/// <summary>
	/// Starts the next queued read unless one is running. A message may already be complete in
	/// the bytes left by the previous one; otherwise the stream is read.
	/// </summary>
	protected void AttemptADequeueRun()
	{
		if (Interlocked.CompareExchange(ref m_readingForMsgDone, 0, 1) != 1)
			return;

		IxraVoStreamingMessageReceiverOperation op;
		lock (m_readOpQueue)
		{
			// Released under the queue lock, so a read enqueued meanwhile finds the flag free.
			if (m_readOpQueue.Count == 0)
			{
				Interlocked.Exchange(ref m_readingForMsgDone, 1);
				return;
			}
			op = (IxraVoStreamingMessageReceiverOperation) m_readOpQueue.Dequeue();
		}

		try
		{
			if (m_buffer.UnProcessedBytesSize > 0)
			{
				op.m_numBytes = m_buffer.UnProcessedBytesSize;
				if (DoEndRead(op))
					return;
			}
			m_stream.BeginRead(m_buffer.GetBytes(), m_buffer.WriteOffset, IxraVoBoundedBuffer.ReadSize, m_doneRead, op);
		}
		catch (Exception ex)
		{
			NotifyError(op, ex);
		}
	}

	/// <summary>
	/// Hands the message content found in the unread bytes to the operation's message and
	/// notifies the operation on its first content, so the reader can start before the whole
	/// message is in. Returns true once the message is complete; the next queued read is then
	/// started. Returns false while more bytes are needed.
	/// </summary>
	protected bool DoEndRead(IxraVoStreamingMessageReceiverOperation op_)
	{
		byte[] bytes      = m_buffer.GetBytes();
		int start         = m_buffer.ReadOffset;
		bool headerRead   = op_.m_msgSize >= 0;
		int prevLength    = op_.m_numBytesPutIn;
		int contentStart  = start;
		bool complete     = m_inspector.IsComplete(bytes, start, m_buffer.UnProcessedBytesSize,
			ref contentStart, ref op_.m_numBytesPutIn, ref op_.m_msgSize);

		int chunk = 0;
		if (op_.m_msgSize >= 0)
		{
			int headerSize = headerRead ? 0 : contentStart - start;
			chunk = headerRead ? op_.m_numBytesPutIn - prevLength : op_.m_numBytesPutIn;
			if (chunk > 0)
				op_.m_message.AddBuffer(new IxraVoBoundedBuffer(bytes, start + headerSize, chunk));
			m_buffer.Processed(headerSize + chunk);
		}

		// The message's stream keeps referring to the array its chunks came from, so the rest
		// moves to a new array instead of being overwritten by the next read.
		if (chunk > 0 || m_buffer.Capacity < IxraVoBoundedBuffer.ReadSize)
			MoveRestToNewBuffer();

		if (op_.m_msgSize >= 0)
			op_.Notify();

		if (complete)
		{
			op_.m_message.Complete();
			Interlocked.Exchange(ref m_readingForMsgDone, 1);
			AttemptADequeueRun();
		}
		return complete;
	}

	protected void MoveRestToNewBuffer()
	{
		int rest     = m_buffer.UnProcessedBytesSize;
		byte[] bytes = new byte[Math.Max(IxraVoBoundedBuffer.AllocSize, rest + IxraVoBoundedBuffer.ReadSize)];
		Array.Copy(m_buffer.GetBytes(), m_buffer.ReadOffset, bytes, 0, rest);
		m_buffer     = new IxraVoBoundedBuffer(bytes, 0, rest);
	}

	protected void NotifyDisconnectState()
	{
		if (OnPipeBroken != null)
		{
			OnPipeBroken(m_callAs, new IxraVoConnectionLayerEventArgs(
				IxraVoConnectionLayerStateEnum.DISCONNECTED,
				m_id,
				m_headOfChain));
		}
	}

	protected IIxraVoMessageFrameInspector m_inspector;
	protected IIxraVoControllableLayer     m_nextControllable;
	protected IxraVoAbstractStream         m_stream;
	protected AsyncCallback                 m_doneRead;
	protected IIxraVoLayer                 m_headOfChain;
	protected Queue                         m_readOpQueue;
	protected IxraVoBoundedBuffer          m_buffer;

	// Class operation
	protected class IxraVoStreamingMessageReceiverOperation : IxraVoAsyncOperation
	{
		public IxraVoStreamingInputMessage m_message         = null;
		public int                       m_numBytes        = -1;
		public int                       m_numBytesPutIn   = 0;
		public int                       m_msgSize         = -1;
		protected bool                   m_notified        = false;

		public IxraVoStreamingMessageReceiverOperation(IIxraVoMessage message_, AsyncCallback cb_, Object state_)
			: base(cb_, state_)
		{
			m_message  = (IxraVoStreamingInputMessage) message_;
		}

		public bool Notified
		{
			get { lock (this) { return m_notified; } }
			set { lock (this) { m_notified = value; } }
		}

		/// <summary>
		/// The check-and-set under lock ensures OperationDoneNotifyUser runs once even if two
		/// threads complete the same operation.
		/// </summary>
		public void Notify()
		{
			bool notify = false;
			lock (this)
			{
				if (!m_notified)
				{
					m_notified = true;
					notify     = true;
				}
			}
			if (notify)
			{
				OperationDoneNotifyUser();
			}
		}
	}

}

}
