/*
 * Carries messages over HTTP request/response exchanges. A send takes the HTTP request from the
 * message's context and starts it through the client, and each response that comes back is queued.
 * Reads take queued responses in order and parse their bodies through the protocol into the
 * caller's message, so each read pairs with one earlier send. The transport object itself is the
 * lock and monitor shared by senders, the completion callback and readers. HTTP failures raise
 * OnPipeBroken with a disconnected state.
 */
using System;
using System.Collections;
using System.Threading;

namespace PrireFen.IxraVo
{
	public class IxraVoHttpMessageTransport : IxraVoAbstractLayer, 
		IIxraVoMessageTransmitter, 
		IIxraVoMessageReceiver, 
		IIxraVoTransportErrorStatus,
		IIxraVoControllableLayer
	{
		protected class MessageAsyncResult : IxraVoAsyncOperation
		{
			/// <summary>
			/// Body length of the request, taken when the send starts and returned by EndSend.
			/// </summary>
			public int m_numBytes;
			public MessageAsyncResult(AsyncCallback cb_, Object state_):base(cb_, state_)
			{}
		}
		public event IxraVoConnectionLayerStateDelegate OnPipeBroken;
		protected delegate int GetMessageDelegate(IIxraVoMessage msg_);

		protected IIxraVoLayer m_headOfChain;

		protected IIxraVoProtocol m_protocol;

		protected IIxraVoHttpRequestResponseClient m_client;

		/// <summary>
		/// Responses not yet read; DoneSend and SyncSend add them, and GetResponseMessage takes
		/// them.
		/// </summary>
		protected Queue m_replyQueue;
		
		protected ArrayList m_opQueue;

		protected GetMessageDelegate m_getResponse;

		protected AsyncCallback m_doneSend;

		protected bool m_isClosed;
		
		public IxraVoHttpMessageTransport(IIxraVoProtocol protocol_)
		{
			m_protocol = protocol_;
			Init();
		}

		protected override void ConfigureLayer(IxraVoLayerConfig config_)
		{
			lock(this)
			{
				// Reopened on each configuration, so a later Cleanup aborts requests again.
				m_isClosed = false;
			}
			m_headOfChain = config_.HeadOfChain;
		}
		
		protected override IxraVoAbstractLayer CloneAbstractLayer()
		{
			return new IxraVoHttpMessageTransport(m_protocol);
		}

		protected void Init()
		{
			m_getResponse = new GetMessageDelegate(GetResponseMessage);
			m_replyQueue = new Queue();
			m_opQueue = new ArrayList();
			m_doneSend = new AsyncCallback(DoneSend);
		}

		[IxraVoLayerDependency]
		public IIxraVoHttpRequestResponseClient Client 
		{
			set{m_client = value;}
		}
		void IIxraVoControllableLayer.Initialize()
		{
		}
		
		void IIxraVoControllableLayer.Cleanup()
		{
			lock(this)
			{
				// Runs only once until the layer is configured again; replies that were not yet
				// read are dropped too.
				if(!m_isClosed)
				{
					m_isClosed = true;
					foreach(IAsyncResult op in m_opQueue.ToArray())
					{
						m_client.Abort(op);
					}
					m_opQueue.Clear();
					m_replyQueue.Clear();
				}
			}
		}
		/// <summary>
		/// Gets or sets the protocol used to (de)serialize messages to and from this transport
		/// </summary>
		public IIxraVoProtocol Protocol
		{
			get{return m_protocol;}
			set{m_protocol = value;}
		}

		public IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, Object state_)
		{
			// The message context must be an IIxraVoHttpRequest, or the cast throws.
			IIxraVoHttpRequest request = (IIxraVoHttpRequest)message_.MessageContext;
			MessageAsyncResult retVal = new MessageAsyncResult(cb_, state_); 
			retVal.m_numBytes = request.Body.Length;
			try
			{
				lock(this)
				{
					// Requests in flight are kept so Cleanup can abort them. The request starts
					// under the lock, so DoneSend cannot look for it before it is put on; one that
					// completed already, here or on another thread, is not put on.
					IAsyncResult requestOp = m_client.BeginSendRequest(request, m_doneSend, retVal);
					if(!requestOp.IsCompleted)
					{
						m_opQueue.Add(requestOp);
					}
				}
			}
			catch(IxraVoHttpException e)
			{
				// The request never started, so the result fails here.
				retVal.Exception = e;
				NotifyDisconnect();
				retVal.OperationDoneNotifyUser();
			}
			return retVal;
		}

		protected void DoneSend(IAsyncResult res_)
		{
			MessageAsyncResult res = (MessageAsyncResult)res_.AsyncState;
			try
			{
				IIxraVoHttpResponse response = m_client.EndSendRequest(res_);
				lock(this)
				{
					// Removed before the response is queued, so Cleanup no longer aborts a request
					// whose reply has arrived.
					m_opQueue.Remove(res_);
					m_replyQueue.Enqueue(response);
					// Wakes one reader waiting in SyncRead or GetResponseMessage.
					Monitor.Pulse(this);
				}
			}
			catch(Exception e)
			{
				res.Exception = e;
				NotifyDisconnect();
			}
			// Runs on both success and failure, so the sender's callback fires in either case.
			res.OperationDoneNotifyUser();
		}

		public int EndSend(IAsyncResult res_) 
		{
			MessageAsyncResult mar = (MessageAsyncResult)res_;
			mar.EndOperation();
			return mar.m_numBytes;
		}
		/// <summary>
		/// Blocks on the client. Returns the body length on success and 0 after an HTTP failure,
		/// which also raises OnPipeBroken; other exceptions pass to the caller.
		/// </summary>
		public int SyncSend(IIxraVoMessage message_, int timeout_)
		{
			IIxraVoHttpRequest request = (IIxraVoHttpRequest)message_.MessageContext;
			int retVal = 0;
			try
			{
				IIxraVoHttpResponse response = m_client.SyncSendRequest(request, timeout_);
				lock(this)
				{
					m_replyQueue.Enqueue(response);
					Monitor.Pulse(this);
				}
				retVal = request.Body.Length;
			}
			catch(IxraVoHttpException)
			{
				NotifyDisconnect();
			}
			return retVal;
		}
		public int SyncRead(IIxraVoMessage message_, int timeOutMilliseconds_)
		{
			lock(this)
			{
				// Waits for a reply no longer than the timeout; GetResponseMessage then takes it.
				while(m_replyQueue.Count == 0)
				{
					if(!Monitor.Wait(this, timeOutMilliseconds_))
						throw new IxraVoTimeOutException(m_id, "IxraVoHttpMessageTransport SyncRead timeout");
				}
				return GetResponseMessage(message_);
			}
		}

		protected int GetResponseMessage(IIxraVoMessage message_)
		{
			int byteCount = 0;
			lock(this)
			{
				// Waits with no timeout, so a read with no earlier send blocks until a response
				// arrives.
				while(m_replyQueue.Count == 0)
				{
					Monitor.Wait(this);
				}
				if(m_replyQueue.Count > 0)
				{
					IIxraVoHttpResponse response = (IIxraVoHttpResponse)m_replyQueue.Dequeue();
					// A response with an empty or null body is still dequeued, but it leaves the
					// message untouched and yields 0.
					if(response.Body != null 
						&& response.Body.Length > 0)
					{
						IxraVoBuffer buffer = new IxraVoBuffer(response.Body, true);
						m_protocol.ProcessBuffer(buffer, message_, out byteCount);
						message_.MessageContext = (IxraVoHttpResponse)response;
					}
				}
			}
			return byteCount;
		}

		public IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, Object state_)
		{
			// Runs GetResponseMessage asynchronously through the delegate, so the caller does not
			// block while waiting for a reply; EndRead returns its byte count.
			return m_getResponse.BeginInvoke(message_, cb_, state_);
		}

		public int EndRead(IAsyncResult res_)
		{
			return m_getResponse.EndInvoke(res_);
		}
		public IIxraVoMessage CreateEmptyMessage()
		{
			return m_protocol.GetNewMessage();
		}
		protected void NotifyDisconnect()
		{
			if(OnPipeBroken != null)
			{
				// Reports the disconnect with this layer's ID and the head of the chain from the
				// last configuration.
				OnPipeBroken(m_callAs, new IxraVoConnectionLayerEventArgs(IxraVoConnectionLayerStateEnum.DISCONNECTED, m_id, m_headOfChain));
			}
		}
	}
}
