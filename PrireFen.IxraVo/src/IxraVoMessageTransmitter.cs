using System.Threading;
using System.Collections;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Net.Sockets;

using PrireFen.Tools;
using PrireFen.Tools.Xml;
using PrireFen.IxraVo;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Asynchronous implementation of the ZensafenNet messageTransmitter
	/// </summary>
	[XmlConfigurator(typeof(IxraVoMessageTransmitterConfigurator))]
	public class IxraVoMessageTransmitter: IxraVoAbstractLayer, IIxraVoMessageTransmitter , IIxraVoTransportErrorStatus
	{
		/// <summary>
		/// The connection layer state notify event builder.
		/// </summary>
		private IxraVoConnectionLayerStateDelegate	m_onPipeBroken;

		/// <summary>
		/// The event notify Connection State dependents.
		/// </summary>
		public event IxraVoConnectionLayerStateDelegate OnPipeBroken
		{
			// Add and remove are synchronized on this instance so concurrent subscribers do not
			// lose each other's delegate when the multicast field is rebuilt.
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

		#region State_Variables
		/// <summary>
		/// The layer by layer current Working Protocol.
		/// </summary>
		protected IIxraVoOutboundProtocol m_protocol;

		/// <summary>
		/// Outbound Message processing final stage stream.
		/// </summary>
		protected IxraVoAbstractStream m_stream;

		/// <summary>
		/// The callback delegate called when the prefix has been written.
		/// </summary>
		protected AsyncCallback  m_doneSendPrefix;
		/// <summary>
		/// The callback delegate called when a content buffer has been written.
		/// </summary>
		protected AsyncCallback  m_doneSendContent;
		/// <summary>
		/// The callback delegate called when the suffix has been written.
		/// </summary>
		protected AsyncCallback  m_doneSendSuffix;
		/// <summary>
		/// The protocol processing on top.
		/// </summary>
		protected IIxraVoLayer m_headOfChain;

		/// <summary>
		/// 1 when no send operation is in progress, 0 while a send operation is in progress
		/// </summary>
		protected int m_fullMsgSent = 1;
		/// <summary>
		/// Send operations waiting to be sent
		/// </summary>
		protected Queue m_sendOpQueue;

        #endregion
        
        #region Constructor_n_Destructor
        /// <summary>
        /// The default Constructor
        /// </summary>
        public IxraVoMessageTransmitter() : base() 
		{
			// Without a protocol argument, messages are framed by IxraVoByteProtocol.
			Init(new IxraVoByteProtocol());
		}
        /// <summary>
        /// Constructor With Protocol as a parameter
        /// </summary>
        /// <param name="protocol_">Working Protocol</param>
        public IxraVoMessageTransmitter( IIxraVoOutboundProtocol protocol_ ) : base()
        {
            Init(protocol_);
        }

        #endregion

		/// <summary>
		/// Initilization
		/// </summary>
		/// <param name="protocol_"></param>
		protected virtual void Init( IIxraVoOutboundProtocol protocol_ )
		{
			m_protocol = protocol_;
			m_sendOpQueue = new Queue();
			// The callbacks are built once here so each BeginWrite reuses the same delegate rather
			// than allocating a new one per write.
			m_doneSendPrefix = new AsyncCallback(DoneSendPrefix);
			m_doneSendContent = new AsyncCallback(DoneSendContent);
			m_doneSendSuffix = new AsyncCallback(DoneSendSuffix);
		}
		/// <summary>
		/// Clone the layer's properties
		/// </summary>
		/// <returns>Object</returns>
		protected override IxraVoAbstractLayer CloneAbstractLayer()
		{
			// The clone shares the same protocol instance; queue, callbacks and send flag are
			// fresh because the constructor calls Init again.
			return new IxraVoMessageTransmitter(m_protocol);
        }

        #region Configured_LifeTime_Methods
        /// <summary>
        /// Resets the send state and keeps the head of the layer chain
        /// </summary>
        /// <param name="config_"></param>
        protected override void ConfigureLayer(IxraVoLayerConfig config_)
		{
			// Reconfiguring reopens the send gate, so a queue left stalled by an earlier
			// connection can start sending again.
			Interlocked.Exchange(ref m_fullMsgSent,1);
			m_headOfChain = config_.HeadOfChain;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get/Set the working protocol for each layer.
        /// </summary>
        public IIxraVoOutboundProtocol Protocol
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

        /// <summary>
        /// Layer_dependency, use property for resolving StreamProvider by a framework.
        /// </summary>
        [IxraVoLayerDependency]
        public IIxraVoIOStreamProvider StreamProvider
        {
            set
            {
                // Only the stream is kept from the provider; a null provider throws here.
                m_stream = value.Stream;
            }
        }
        #endregion
        #region InProcess_Class
        /// <summary>
        /// Buffers provided for sending, indicates the end of an operation.
        /// </summary>
        protected class SendAsyncOperation : IxraVoAsyncOperation 
		{
			/// <summary>
			/// Total size of the data to be sent
			/// </summary>
			public int							m_totalSize;
			/// <summary>
			/// If the message is held in a single buffer, this points to it.
			/// </summary>
			public IxraVoBoundedBuffer		    m_content;
			/// <summary>
			/// If the prefix is allocated, this points to it.
			/// </summary>
			public IxraVoBoundedBuffer			m_prefix;
			/// <summary>
			/// If the suffix is allocated, this points to it.
			/// </summary>
			public IxraVoBoundedBuffer			m_suffix;
			/// <summary>
			/// If the message contains multiple buffers, this points to them.
			/// </summary>
			public IxraVoBoundedBuffer[]		m_contentList;
			/// <summary>
			/// Number of buffers we are sending for this operation
			/// </summary>
			public int							m_numBuffers; 
			/// <summary>
			/// Number of buffers already sent
			/// </summary>
			public int							m_numBuffersSent;

			/// <summary>
			/// Constructor fills in all the member variables, notably we need to know AsyncCallback used,
			/// and the filled in prefix and suffix.
			/// </summary>
			public SendAsyncOperation(IxraVoBoundedBuffer content_,
				IxraVoBoundedBuffer prefix_,
				IxraVoBoundedBuffer suffix_,
				int totalSize_,  
				AsyncCallback cb_,
				object state_) : base(cb_, state_)
			{
				m_content = content_;
				m_prefix = prefix_;
				m_suffix = suffix_;
				m_totalSize = totalSize_;
			}

			/// <summary>
			/// Constructor fills in all the member variables, notably we need to know AsyncCallback used,
			/// and the filled in prefix and suffix.
			/// </summary>
			public SendAsyncOperation(IxraVoBoundedBuffer[] contentList_, int numBuffers_, int totalSize_,
				IxraVoBoundedBuffer prefix_,
				IxraVoBoundedBuffer suffix_,
				AsyncCallback cb_,
				object state_) : base(cb_, state_)
			{
				m_contentList = contentList_;
				m_numBuffers = numBuffers_;
				m_totalSize = totalSize_;
				m_prefix = prefix_;
				m_suffix = suffix_;
			}
        }
        #endregion
        #region OutBound_Methods
        /// <summary>
        /// Sends a ZensafenNet message through the async streams
        /// This will generally be some subclass of ZensafenNetMessage
        /// </summary>
        /// <param name="message_"></param>
        /// <param name="cb_"></param>
        /// <param name="state_"></param>
        /// <returns></returns>
        public virtual IAsyncResult BeginSend( IIxraVoMessage message_, AsyncCallback cb_, object state_ )
		{
			// Go through protocol and construct/or not a send async op
			SendAsyncOperation sendOp;
			IxraVoBoundedBuffer[] contentList;
			int numBuffers;
			int totalSize;

			IxraVoBoundedBuffer prefix;
			IxraVoBoundedBuffer suffix;
			IxraVoBoundedBuffer content;

			if( m_protocol.ContainsMultipleBuffers( message_ ) )
			{
				// Content is in multiple buffers
				m_protocol.PrepareForSend(message_, out contentList, out numBuffers, out totalSize, out prefix, out suffix);
				sendOp = new SendAsyncOperation(contentList, numBuffers, totalSize, prefix, suffix, cb_, state_);
			}
			else
			{
				// Content is in a single buffer
				m_protocol.PrepareForSend(message_, out content, out prefix, out suffix);
				// Single buffer case: the reported total is the unprocessed bytes of content,
				// prefix and suffix, e.g. 100 + 4 + 2 gives 106.
				sendOp = new SendAsyncOperation(content, prefix, suffix, content.UnProcessedBytesSize + prefix.UnProcessedBytesSize + suffix.UnProcessedBytesSize , cb_, state_);
			}

			// The queue is locked because BeginSend may run on caller threads while completion
			// callbacks dequeue on I/O threads.
			lock( m_sendOpQueue )
			{
				m_sendOpQueue.Enqueue(sendOp);
			}

			// Enqueue comes before StartSending so that an idle transmitter picks up this
			// operation at once; if a send is already running, the completion chain will reach it.
			StartSending();

			return sendOp;
        }
        

		/// <summary>
		/// Starts sending the messages
		/// </summary>
		protected virtual void StartSending()
		{
			SendAsyncOperation sendOp = null;
			bool doneSendLoop = true;

			// Only the thread that flips the flag from 1 to 0 starts a write; this keeps at most
			// one message on the stream at a time so prefix, content and suffix of different
			// messages never interleave.
			if( 1 == Interlocked.CompareExchange(ref m_fullMsgSent, 0, 1) )
			{
				lock (m_sendOpQueue)
				{
					if( m_sendOpQueue.Count > 0 )
					{
						sendOp = (SendAsyncOperation)m_sendOpQueue.Dequeue();

						try 
						{
							// Order on the wire is always prefix, then content buffers in index
							// order, then suffix; each stage is started from the previous stage's
							// callback.
							if( sendOp.m_prefix.Allocated )
							{
								m_stream.BeginWrite(sendOp.m_prefix.GetBytes(), sendOp.m_prefix.ReadOffset, sendOp.m_prefix.UnProcessedBytesSize, 
									m_doneSendPrefix, sendOp);
							}
							else if( null == sendOp.m_contentList )
							{
								m_stream.BeginWrite(sendOp.m_content.GetBytes(), sendOp.m_content.ReadOffset, sendOp.m_content.UnProcessedBytesSize, 
									m_doneSendContent, sendOp);
							}
							else
							{
								int buffNum = sendOp.m_numBuffersSent;

								m_stream.BeginWrite(sendOp.m_contentList[buffNum].GetBytes(), sendOp.m_contentList[buffNum].ReadOffset, 
									sendOp.m_contentList[buffNum].UnProcessedBytesSize,m_doneSendContent, sendOp);
							}
							// A write is in flight, so its callback now owns the operation and
							// will finish it.
							doneSendLoop = false;
						}
						catch( IxraVoBrokenPipeException e )
						{
							// A broken pipe is reported to OnPipeBroken listeners, then stored on
							// the operation like any other failure so EndSend can surface it.
							NotifyDisconnectState();
							sendOp.Exception = e;
						}
						catch( Exception e )
						{
							sendOp.Exception = e;
						}
					}
					else
					{
						// No operations available, hence release the send loop.
						Interlocked.Exchange(ref m_fullMsgSent,1);
						// The flag must be reset to 1 when the queue is empty, otherwise the next
						// BeginSend could never win the CompareExchange.
						doneSendLoop = false;
					}
				}
			}

			// Notify user that send operation is done
			if( doneSendLoop && null != sendOp )
			{
				// Reached only when starting the first write threw; completing here reopens the
				// gate and moves on to the next queued message.
				OperationDone(sendOp);
			}
		}



		/// <summary>
		/// Called when the prefix is sent
		/// </summary>
		/// <param name="ar_"></param>
		private void DoneSendPrefix(IAsyncResult ar_)
		{
			bool doneSendLoop = true;
			SendAsyncOperation sendOp = (SendAsyncOperation)ar_.AsyncState;

			// Done sending the prefix, send the content
			try
			{
				// EndWrite rethrows any failure from the prefix write, which is caught below and
				// ends the operation.
				m_stream.EndWrite(ar_);

				if( null == sendOp.m_contentList )
				{
					m_stream.BeginWrite(sendOp.m_content.GetBytes(), sendOp.m_content.ReadOffset, sendOp.m_content.UnProcessedBytesSize, 
						m_doneSendContent, sendOp);
				}
				else
				{
					int buffNum = sendOp.m_numBuffersSent;

					m_stream.BeginWrite(sendOp.m_contentList[buffNum].GetBytes(), sendOp.m_contentList[buffNum].ReadOffset, 
						sendOp.m_contentList[buffNum].UnProcessedBytesSize, m_doneSendContent, sendOp);
				}
				doneSendLoop = false;
			}
			catch( IxraVoBrokenPipeException e )
			{
				NotifyDisconnectState();
				sendOp.Exception = e;
			}
			catch( Exception e )
			{
				sendOp.Exception = e;
			}

			if( doneSendLoop )
			{
				OperationDone(sendOp);
			}
		}
		/// <summary>
		/// Called when the operation is done. It tags the final, and notifies the user of the end of the send operation,
		/// and lets the next send operation occur.
		/// </summary>
		/// <param name="op_">Send operation to mark as complete</param>
		private void OperationDone(SendAsyncOperation op_)
		{
			// The gate is reopened before the user is notified and before StartSending, so the
			// recursive StartSending can claim it for the next queued message.
			Interlocked.Exchange(ref m_fullMsgSent,1);
			op_.OperationDoneNotifyUser();
			StartSending();
        }
        /// <summary>
        /// A buffer was sent possibly sending more buffers
        /// </summary>
        /// <param name="ar_"></param>
        private void DoneSendContent(IAsyncResult ar_)
		{
			bool doneSendLoop = true;
			SendAsyncOperation sendOp = (SendAsyncOperation) ar_.AsyncState;
			try
			{
				m_stream.EndWrite(ar_);

				if( null != sendOp.m_contentList )
				{
					// Each completed content write advances the index for the list case; the
					// single buffer case needs no counter.
					Interlocked.Increment(ref sendOp.m_numBuffersSent);
				}
	
				// Content is finished when there is no list, or when the count sent equals
				// m_numBuffers, e.g. 3 of 3; with no suffix allocated the operation completes
				// right away.
				if( null == sendOp.m_contentList || sendOp.m_numBuffersSent == sendOp.m_numBuffers)
				{
					// Now we can send the suffix
					if( sendOp.m_suffix.Allocated )
					{
						m_stream.BeginWrite(sendOp.m_suffix.GetBytes(), sendOp.m_suffix.ReadOffset, sendOp.m_suffix.UnProcessedBytesSize, 
							m_doneSendSuffix, sendOp);
						doneSendLoop = false;
					}
				}
				else
				{
					// More buffers to send, send the next buffer
					int buffNum = sendOp.m_numBuffersSent;
					m_stream.BeginWrite(sendOp.m_contentList[buffNum].GetBytes(), sendOp.m_contentList[buffNum].ReadOffset, 
						sendOp.m_contentList[buffNum].UnProcessedBytesSize, m_doneSendContent, sendOp);
					doneSendLoop = false;
				}
			}
			catch( IxraVoBrokenPipeException e )
			{
				NotifyDisconnectState();
				sendOp.Exception = e;
			}
			catch( Exception e)
			{
				sendOp.Exception = e;
			}

			if( doneSendLoop )
			{
				OperationDone(sendOp);
			}
		}

		/// <summary>
		/// The suffix has been sent, operation is complete, send next in queue
		/// </summary>
		/// <param name="ar_"></param>
		private void DoneSendSuffix( IAsyncResult ar_ )
		{
			SendAsyncOperation sendOp = (SendAsyncOperation)ar_.AsyncState;

			try
			{
				m_stream.EndWrite(ar_);
			}
			catch(IxraVoBrokenPipeException e)
			{
				NotifyDisconnectState();
				sendOp.Exception=e;
			} 
			catch(Exception e)
			{
				sendOp.Exception=e;
			}

			// The operation completes whether or not the suffix write succeeded; any failure is
			// recorded on it first.
			OperationDone(sendOp);
		}

		/// <summary>
		/// Tests whether an exception was thrown.
		/// </summary>
		/// <param name="ar_"></param>
		/// <returns></returns>
		public int EndSend( IAsyncResult ar_ )
		{
			// The result must be the object BeginSend returned; any other IAsyncResult fails the
			// cast.
			SendAsyncOperation sendOp = (SendAsyncOperation)ar_;
			sendOp.EndOperation();
			// Returns the size computed at BeginSend, not the number of bytes confirmed written.
			return sendOp.m_totalSize;
		}

		/// <summary>
		/// Synchronous send, timesout if no response in specified number of millisecs
		/// </summary>
		/// <param name="message_"></param>
		/// <param name="timeoutMilliSeconds_"></param>
		/// <returns></returns>
		public int SyncSend( IIxraVoMessage message_, int timeoutMilliSeconds_ )
		{
			SendAsyncOperation sendOp = (SendAsyncOperation)BeginSend( message_, null, null );
			// The total size is returned even if the wait times out before the send completes.
			sendOp.TryToEndOperation(timeoutMilliSeconds_);
			return sendOp.m_totalSize;
        }
        #endregion

        #region INotifier_Methods
        /// <summary>
        ///  This method is called when something wrong has been detected in the stream. it bubble ups the event for all listeners.
        /// </summary>
        protected void NotifyDisconnectState()
		{
			// The delegate is copied first so a concurrent remove cannot null it between the check
			// and the call.
			IxraVoConnectionLayerStateDelegate handler = m_onPipeBroken;
			if (handler!=null) 
				handler(m_callAs,new IxraVoConnectionLayerEventArgs(IxraVoConnectionLayerStateEnum.DISCONNECTED, m_id, m_headOfChain ));
        }
        #endregion
    }
}
