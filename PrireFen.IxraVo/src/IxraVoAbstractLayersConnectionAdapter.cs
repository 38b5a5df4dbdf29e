using System;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace PrireFen.IxraVo
{
	public abstract partial class IxraVoAbstractLayersConnectionAdapter : IxraVoAbstractLayer, IIxraVoConnection, IIxraVoSecurable, IIxraVoConnectable2, IIxraVoConnectable, IDisposable
	{
		///////////////////////////////////////////////////////////////////
		//
		// Public members 
		//
		/// <summary>
		/// Notification stage connected event. This event occurs
		/// when a connection has been established. This event
		/// is also generated after every successful retry.
		/// This event is always generated regardless of whether
		/// the connection was ever disconnected, including at
		/// the initial establishment of the connection.
		/// OnState, OnConnect and OnDisconnect are generated at
		/// in the same or a following order.
		/// </summary>
		public event IxraVoStateDelegate                        OnState                   { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onState += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onState -= value; } }

		/// <summary>
		/// Notification of a disconnection. A disconnect will
		/// always occur before a connect. This event will occur after
		/// a connection is established and the link goes down for some
		/// amount of time,and after a connection has been shutdown.
		///OnState, OnConnect and OnDisconnect are generated at
		/// in the same or a following order.
		///</summary>
		public event IxraVoDisconnectDelegate                   OnDisconnect              { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onDisconnect += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onDisconnect -= value; } }

		/// <summary>
		/// Notification that a connection has re-connected.
		/// Only occurs after an initial disconnect and retry.
		/// OnState, OnConnect and OnDisconnect are generated at
		/// in the same or a following order.
		/// </summary>
		public event IxraVoConnectDelegate                      OnConnect                 { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onConnect += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onConnect -= value; } }

		/// <summary>
		/// Notification of a connection error. This occurs in
		/// any combination of states.
		/// </summary>
		public event IxraVoErrorDelegate                        OnError                   { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onError += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onError -= value; } }

		/// <summary>
		/// Notification of a retry event. This occurs prior
		/// to an attempt to re-connect after a disconnect id
		/// detected.
		/// </summary>
		public event IxraVoRetryDelegate                        OnRetry                   { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onRetry += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onRetry -= value; } }

		/// <summary>
		/// Transient disconnected event. Occurs when an active connection
		/// is choosen to a new address or a new address family.
		/// Applicable only when this connection is in a transient mode.
		/// </summary>
		public event IxraVoTransientDisconnectDelegate          OnTransientDisconnect     { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onTransientDisconnect += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onTransientDisconnect -= value; } }

		/// <summary>
		/// Transient retry event. Occurs when a connection is choosen
		/// for retry. Applicable only when this connection is in a
		/// transient mode.
		/// </summary>
		public event IxraVoTransientRetryDelegate               OnTransientRetry          { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onTransientRetry += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onTransientRetry -= value; } }

		/// <summary>
		/// Transient re-connected event. Occurs when a connection has been
		/// established to a new address or a new address family. Applicable
		/// only when this connection is in a transient mode.
		/// </summary>
		public event IxraVoTransientReconnectDelegate           OnTransientReconnect      { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onTransientReconnect += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onTransientReconnect -= value; } }

		/// <summary>
		/// Notification of a read of a complete message into a 
		/// buffer or file. This event will only ever occur if
		/// reading messages is enabled.
		/// </summary>
		public event IxraVoReadDelegate                         OnRead                    { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onRead += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onRead -= value; } }

		/// <summary>
		/// Notification of a send complete of a message. Sends
		/// may be either synchronous or asynchrounous.
		/// </summary>
		public event IxraVoSendDoneDelegate                     OnSendDone                { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onSendDone += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onSendDone -= value; } }

		/// <summary>
		/// Notification of traffic that is active for a connection
		/// when tapping is enabled. The IxraVoTapLayerOptionEnum
		/// determines what type of traffic is generated.
		/// </summary>
		public event IxraVoTapDelegate                          OnTap                     { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onTap += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onTap -= value; } }

		/// <summary>
		/// An unsynched read event. This is published directly in the connection
		/// read delegate rather than being routed through a NetException.Loop
		/// to sync with the application thread. This read event is intended
		/// for use with multi-threaded applications, without a NetException.Loop like
		/// the ThreadPoolLoop. For single threaded applications it is better
		/// to use the standard OnRead event. 
		/// </summary>
		public event IxraVoReadDelegate                         OnUnSynchronisedReadEvent { [MethodImpl( MethodImplOptions.Synchronized )] add { m_onUnSynchronisedRead += value; } [MethodImpl( MethodImplOptions.Synchronized )] remove { m_onUnSynchronisedRead -= value; } }

		// end public members
		//
		///////////////////////////////////////////////////////////////////

		// ****** Event delegates ******
		private IxraVoStateDelegate							 m_onState;
		private IxraVoDisconnectDelegate						 m_onDisconnect;
		private IxraVoConnectDelegate							 m_onConnect;
		private IxraVoErrorDelegate							 m_onError;
		private IxraVoRetryDelegate							 m_onRetry;
		private IxraVoTransientDisconnectDelegate				 m_onTransientDisconnect;
		private IxraVoTransientRetryDelegate					 m_onTransientRetry;
		private IxraVoTransientReconnectDelegate				 m_onTransientReconnect;
		private IxraVoReadDelegate								 m_onRead;
		private IxraVoSendDoneDelegate							 m_onSendDone;
		private IxraVoTapDelegate								 m_onTap;
		private IxraVoReadDelegate								 m_onUnSynchronisedRead;

		// ****** Constants ******
		public const int										 SYNC_CONNECT_TIMEOUT   = -1;
		/// <summary>
		/// These are the only two values m_isDisposed takes, and it moves only from RUNNING to
		/// DISPOSED.
		/// </summary>
		protected const int										 DISPOSED               =  1;
		protected const int									     RUNNING                =  0;

		/// <summary>
		/// Taken when reading m_state through the properties and when updating it from layer and
		/// retry callbacks.
		/// </summary>
		protected object										 m_stateLock            = new object();

		protected string 										 m_type;
		protected IxraVoConnectionStateEnum					 m_state;
		/// <summary>
		/// True from an ESTABLISHED layer event until the next DISCONNECTED or CONNECTING event. It
		/// decides whether a disconnect is reported.
		/// </summary>
		protected bool											 m_connected            = false;

		/// <summary>
		/// Set by the retry controller callback when the last allowed retry starts, and cleared by
		/// the DISCONNECTED that follows it.
		/// </summary>
		protected bool											 m_maxRetriesReached    = false;
		protected bool									         m_doRetry              = true;
	
		protected int											 m_maxRetries           = IxraVoConnectionConstants.INFINITE_RETRIES;
		protected long											 m_maxRetryTime         = IxraVoConnectionConstants.DEFAULT_MAX_RETRY_TIME;
	
		protected bool											 m_readingEnabled       = false;
		protected bool											 m_tapping              = false;
		protected int											 m_isDisposed           = RUNNING;

		static protected int									 m_idCounter            = 0;

		protected IIxraVoLoop									 m_loop;
		protected DateTime										 m_connectTime;
		protected bool										     m_keepAlive;

		protected IIxraVoLayer								     m_rootLayer;							  
		protected IIxraVoConnector						         m_connector;
		protected IIxraVoMessageTransport				         m_transport;	
		protected IIxraVoRetryController				         m_retry;
		protected IIxraVoAddressList                            m_endPointList;
		protected IIxraVoControllableLayer						 m_controllable;
		protected IIxraVoProxy									 m_proxy;
		protected IxraVoTapLayer								 m_tap;
		protected IxraVoSocket									 m_socket;

		// Abstract layers init and build
		protected abstract IIxraVoLayer                         BuildLayers();

		// ****** Stage async delegates ******
		protected AsyncCallback 								 m_doneAsyncConnect, m_doneConnect, m_doneSend, m_doneRead;

		// ***** Stage sync callback delegates ******
		protected IxraVoVoidObjectDelegate 					 m_syncedConnectNotify, m_syncedDisconnectNotify, m_syncedRetryNotify, m_syncedTapNotify, m_syncedErrorNotify;
		protected IxraVoVoidVoidDelegate						 m_syncedTransientDisconnectNotify, m_syncedTransientReconnectNotify, m_syncedTransientRetryNotify;
		protected IxraVoVoidObjectDelegate						 m_syncedDoneSendNotify, m_syncedReadNotify;

		/// <summary>
		/// This is the last state object given to AsyncConnect. It is passed with every connect and
		/// disconnect event afterwards, including those caused by retries.
		/// </summary>
		protected object										 m_asyncConnectObj;


		// ****** Constructors ******
		public IxraVoAbstractLayersConnectionAdapter()
		{
		}

		public IxraVoAbstractLayersConnectionAdapter( IIxraVoLoop loop_ ) : this( loop_, null )
		{
		}

		/// <summary>
		/// Init, SetupConfig and SetupTapLayer run in this order from the constructor, so overrides
		/// in derived classes run before the derived constructor body. The parameterless
		/// constructor runs none of them and leaves delegates, m_tap, m_config and m_id null.
		/// </summary>
		public IxraVoAbstractLayersConnectionAdapter( IIxraVoLoop loop_, IxraVoID id_ )
		{
			m_loop = loop_;

			Init();
			SetupConfig( id_ );
			SetupTapLayer();
		}

		/// <summary>
		/// Performs object initialization
		/// </summary>
		protected virtual void Init()
		{
			// Delegates are created once here and reused for every dispatch instead of being
			// allocated per event.
			m_doneConnect                     = new AsyncCallback( DoneConnect );
			m_doneSend                        = new AsyncCallback( DoneSend );
			m_doneRead                        = new AsyncCallback( DoneRead );
			m_doneAsyncConnect                = new AsyncCallback( DoneAsyncConnect );

			m_syncedConnectNotify             = new IxraVoVoidObjectDelegate( SyncedConnectNotify );
			m_syncedDisconnectNotify          = new IxraVoVoidObjectDelegate( SyncedDisconnectNotify );
			m_syncedRetryNotify               = new IxraVoVoidObjectDelegate( SyncedRetryNotify );
			m_syncedTapNotify                 = new IxraVoVoidObjectDelegate( SyncedTapNotify );
			m_syncedErrorNotify               = new IxraVoVoidObjectDelegate( SyncedErrorNotify );

			m_syncedTransientDisconnectNotify = new IxraVoVoidVoidDelegate( SyncedTransientDisconnectNotify );
			m_syncedTransientReconnectNotify  = new IxraVoVoidVoidDelegate( SyncedTransientReconnectNotify );
			m_syncedTransientRetryNotify      = new IxraVoVoidVoidDelegate( SyncedTransientRetryNotify );

			m_syncedDoneSendNotify            = new IxraVoVoidObjectDelegate( SyncedDoneSendNotify );
			m_syncedReadNotify                = new IxraVoVoidObjectDelegate( SyncedReadNotify );
		}

		/// <summary>
		/// Sets up a basic uniquely identified config. This ID local only, not protocol ID.
		/// </summary>
		protected virtual void SetupConfig()
		{
			SetupConfig( null );
		}

		/// <summary>
		/// Sets up the ID from uset or assigns a unique ID  if the ID is null.
		/// </summary>
		/// <param name="id_"></param>
		protected virtual void SetupConfig( IxraVoID id_ )
		{
			m_config = new IxraVoLayerConfig();
			// Events are raised with m_callAs as sender, which starts out as this.
			m_callAs = this;
			m_config.CallAs = this;

			if( id_ == null )
			{
				// The static counter is shared by all instances and incremented atomically, so ids
				// are unique across threads. The first connection becomes "IxraVo_conn1", the
				// second "IxraVo_conn2". After int.MaxValue the counter wraps to negative values.
				m_id = new IxraVoID( "IxraVo_conn" + Interlocked.Increment( ref m_idCounter ) );
			}
			else
			{
				m_id = id_;
			}

			m_config.ID = m_id;
		}

		/// <summary>
		/// Initialises the tap layer. And set up the notificaion delegate.
		/// </summary>
		protected virtual void SetupTapLayer()
		{
			m_tap = new IxraVoTapLayer();
			// All tap traffic from the layer enters through OnTapInvoked.
			m_tap.OnTap += new IxraVoTapLayerDelegate( OnTapInvoked );
		}

		/// <summary>
		/// Initialise abstract layers
		/// </summary>
		protected virtual void InitializeLayers()
		{
		}

		/// <summary>
		/// Builds the layer chain on the first connect. Building configures the chain, which runs
		/// each layer's dependency injection. The connector and the retry controller are then
		/// taken from the chain, the settings made before it existed are handed on, and the
		/// handlers that turn layer events into this connection's events are subscribed. Later
		/// calls find the chain built and change nothing.
		/// </summary>
		protected virtual void SetupLayers()
		{
			lock( m_stateLock )
			{
				if( null != m_rootLayer )
				{
					return;
				}

				InitializeLayers();
				m_rootLayer = BuildLayers();

				m_connector = (IIxraVoConnector) m_rootLayer.FindFirstImplementation( typeof( IIxraVoConnector ) );
				m_retry = (IIxraVoRetryController) m_rootLayer.FindFirstImplementation( typeof( IIxraVoRetryController ) );
				IIxraVoConnectionStatus status = (IIxraVoConnectionStatus) m_rootLayer.FindFirstImplementation( typeof( IIxraVoConnectionStatus ) );

				// Configuring the chain resets the transport's reading flag, so it is set again.
				m_transport.ReadingEnabled = m_readingEnabled;
				if( null != m_retry )
				{
					m_retry.MaxRetries = m_maxRetries;
					m_retry.MaximumTimeOut = TimeSpan.FromMilliseconds( m_maxRetryTime );
					m_retry.Retrying = m_doRetry ? IxraVoRetryEnum.ENABLED : IxraVoRetryEnum.DISABLED;
					m_retry.OnRetryState += new IxraVoRetryControllerDelegate( OnRetryStateChanged );
				}
				if( null != m_socket && m_keepAlive )
				{
					ConfigureKeepAlive( m_socket );
				}

				if( null != status )
				{
					status.OnState += new IxraVoConnectionLayerStateDelegate( OnConnectionStateChanged );
				}
				m_transport.OnRead += new IxraVoReadDelegate( OnReadDone );
				m_transport.OnSendDone += new IxraVoSendDoneDelegate( AsyncSendDone );
				m_transport.OnError += new IxraVoErrorDelegate( OnErrorInvoked );
			}
		}

		/// <summary>
		/// The type of this instance. 
		/// </summary>
		protected string InstanceType
		{
			get
			{
				// Computed once from the most derived type and cached.
				if( m_type == null )
				{
					m_type = GetType().ToString();
				}

				return m_type;
			}
		}


		// ******  Connect Members ******
		/// <summary>
		/// Synchronous connect function. Set address of this connection and connect to that address. Blocks until connected or timeout.
		/// Throws exception on timeout or failure to connect.
		/// </summary>
		/// <param name="address_">The address to connect to</param>
		/// <param name="timeout_">The millisecond time out. -1 for infinite wait.</param>
		public void SyncConnect( IIxraVoAddress address_, int timeout_ )
		{
			SetupLayers();

			// A null address keeps the primary address already configured.
			if( address_ != null )
			{
				this.PrimaryAddress = address_;
			}

			// Synchronous connect, get the connection layer to do the legwork of connecting
			m_connector.SyncConnect( timeout_ );
			// This is reached only if the connector returned without throwing, so a failed or
			// timed-out connect leaves the state unchanged.
			m_state = IxraVoConnectionStateEnum.ESTABLISHED;
		}

		/// <summary>
		/// Synchronous connect function. Set address of this connection and connect to that address. Blocks until connected.
		/// Throws exception on failure to connect.
		/// </summary>
		/// <param name="address_">The address to connect to</param>
		public void SyncConnect( IIxraVoAddress address_ )
		{
			// SYNC_CONNECT_TIMEOUT is -1, which waits without limit.
			SyncConnect( address_, SYNC_CONNECT_TIMEOUT );
		}

		/// <summary>
		/// Connect to the address already contained in this connection. Blocks until connected.
		/// </summary>
		public void SyncConnect()
		{
			SetupLayers();

			// Synchronous connect, get the connection layer to do the legwork of connecting
			m_connector.SyncConnect( SYNC_CONNECT_TIMEOUT );
			m_state = IxraVoConnectionStateEnum.ESTABLISHED;
		}

		/// <summary>
		/// Associate a state object and connect. Client's state event is invoked at completion.
		/// </summary>
		/// <param name="state_"></param>
		public void AsyncConnect( object state_ )
		{
			// The state object is stored before the connect begins, so connect and disconnect
			// events raised by this or later retries carry it.
			m_asyncConnectObj = state_;
			BeginConnect( m_doneAsyncConnect, state_ );
		}

		/// <summary>
		/// Set address, associate a state object and connect.
		/// </summary>
		/// <param name="address_"></param>
		/// <param name="state_"></param>
		public void AsyncConnect( IIxraVoAddress address_, object state_ )
		{
			m_asyncConnectObj = state_;
			BeginConnect( address_, m_doneAsyncConnect, state_ );
		}

		/// <summary>
		/// Local callback for async connect operation.
		/// </summary>
		/// <param name="res_"></param>
		protected void DoneAsyncConnect( IAsyncResult res_ )
		{
			try
			{
				// A failure is reported through OnError with the caller's state instead of being
				// rethrown, since no caller is waiting on this callback.
				EndConnect( res_ );
				m_state = IxraVoConnectionStateEnum.ESTABLISHED;
			}
			catch( Exception e )
			{
				ErrorNotify( IxraVoConnectionErrorEnum.CONNECT_FAILED, e, res_.AsyncState );
			}
		}
		// end Connect Members

		// ******  BeginConnect Group ********
		/// <summary>
		/// Begin an asynchronous connect using the pre-configured options and remote address.
		/// </summary>
		/// <param name="cb_"></param>
		/// <param name="state_"></param>
		/// <returns></returns>
		public IAsyncResult BeginConnect( AsyncCallback cb_, object state_ )
		{
			SetupLayers();

			// Asynchronous connect, get the connection layer to do the legwork of connecting
			return m_connector.BeginConnect( cb_, state_ );
		}

		/// <summary>
		/// Begin an asynchronous connect to the passed remote address.
		/// </summary>
		/// <param name="address_"></param>
		/// <param name="cb_"></param>
		/// <param name="state_"></param>
		/// <returns></returns>
		public IAsyncResult BeginConnect( IIxraVoAddress address_, AsyncCallback cb_, object state_ )
		{
			SetupLayers();

			if( address_ != null )
			{
				this.PrimaryAddress = address_;
			}

			// The caller's callback and state are wrapped so that the connector completes into
			// DoneConnect. The wrapper, not the connector's result, is what the caller must hand
			// to EndConnect.
			IxraVoAsyncOperation asyncOp = new IxraVoAsyncOperation( m_loop, cb_, state_ );

			// Asynchronous connect, get the connection layer to do the legwork of connecting
			m_connector.BeginConnect( m_doneConnect, asyncOp );

			return asyncOp;
		}

		/// <summary>
		/// Begin an asynchronous connect using the passed authentication context.
		/// </summary>
		/// <param name="security_"></param>
		/// <param name="cb_"></param>
		/// <param name="state_"></param>
		/// <returns></returns>
		public virtual IAsyncResult BeginConnect( IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_ )
		{
			throw new NotSupportedException( "BeginConnect(IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_) is not supported in IxraVoAbstractLayersConnectionAdapter." );
		}

		public virtual IAsyncResult BeginConnect( IIxraVoAddress address_, IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_ )
		{
			throw new NotSupportedException( "BeginConnect(IIxraVoAddress address_, IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_) is not supported in IxraVoAbstractLayersConnectionAdapter." );
		}

		/// <summary>
		/// Connect to a supplied address, optionally without retries.
		/// </summary>
		/// <param name="address_"></param>
		/// <param name="doRetry_"></param>
		/// <param name="cb_"></param>
		/// <param name="state_"></param>
		/// <returns></returns>
		public IAsyncResult BeginConnect( IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_ )
		{
			return DoBeginConnect( address_, doRetry_, cb_, state_ );
		}

		protected virtual IAsyncResult DoBeginConnect( IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_ )
		{
			SetupLayers();

			if( address_ != null )
			{
				this.PrimaryAddress = address_;
			}

			// Passing false disables retries on the controller for this and later connects.
			// Passing true leaves the controller's current setting as it is and does not re-enable
			// retries.
			if( !doRetry_ )
			{
				m_retry.Retrying = IxraVoRetryEnum.DISABLED;
			}

			// Shove an async operation at the bottom of the stack for disconnect/connect
			IxraVoAsyncOperation asyncOp = new IxraVoAsyncOperation( m_loop, cb_, state_ );
	
			// Asynchronous connect, get the connection layer to do the legwork of connecting
			m_connector.BeginConnect( m_doneConnect, asyncOp );

			return asyncOp;
		}

		/// <summary>
		/// Connect to the configured address.
		/// </summary>
		/// <param name="doRetry_"></param>
		/// <param name="cb_"></param>
		/// <param name="state_"></param>
		/// <returns></returns>
		public IAsyncResult BeginConnect( bool doRetry_, AsyncCallback cb_, object state_ )
		{
			return DoBeginConnect( null, doRetry_, cb_, state_ );
		}

		protected void DoneConnect( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoAsyncOperation asyncOp = (IxraVoAsyncOperation) res_.AsyncState;

			try
			{
				// NOTE that for BeginConnect the operation object doesn't get assigned a result.
				// This is because BeginConnect only returns a Socket and therefore we
				// can only assign it to the asyncOp.Results and subsequently
				// pass the results to the End<Operation> method of the client.
				// Because we don't have any results assigned to asyncOp it doesn't really matter
				// so we do nothing with asyncOp.Success
				m_connector.EndConnect( res_ ); 
				m_state = IxraVoConnectionStateEnum.ESTABLISHED;
			}
			catch( Exception e )
			{
				// Failures are stored on the operation instead of thrown, because this runs as the
				// connector's completion callback. OperationDoneNotifyUser is reached on both
				// success and failure.
				asyncOp.Exception = e;
			}
			asyncOp.OperationDoneNotifyUser();
		}

		// ****** End BeginConnect Group ******

		/// <summary>
		/// End an async connection. This should be called at the end of
		/// completion delegate to ensure that any exceptions have been
		/// checked.
		/// </summary>
		/// <param name="res_"></param>
		public void EndConnect( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoAsyncOperation asyncOp = (IxraVoAsyncOperation) res_;
			asyncOp.EndOperation();
		}

		/// <summary> 
		/// Close this connection. This will close all underlying layers.
		/// </summary>
		public void Close()
		{
			lock( m_stateLock )
			{
				// m_connector is null until layers are set up. Close still updates the state in
				// that case.
				if( null != m_connector )
				{
					m_connector.Close();
				}

				if( IxraVoConnectionStateEnum.DISCONNECTED != m_state )
				{
					// A cancelled retry is recorded as RETRY_CANCELLED so that it can be told
					// apart from a plain disconnect. An already DISCONNECTED state is left
					// unchanged.
					if( IxraVoConnectionStateEnum.RETRYING == m_state )
					{
						m_state = IxraVoConnectionStateEnum.RETRY_CANCELLED;
					}
					else
					{
						m_state = IxraVoConnectionStateEnum.DISCONNECTED;
					}
				}
			}
		}

		// ***** Send ***** 
		/// <summary>
		/// Send sychronous. Waits for all data to be sent. Returns
		/// when all data sent or timeout.
		/// </summary>
		/// <param name="msg_">Message to send</param>
		/// <param name="timeout_">Timeout in ms, if set to -1 the call will block indefinitely</param>
		/// <returns>The number of bytes sent.</returns>
		public int SyncSend( IIxraVoMessage msg_, int timeout_ )
		{
			CheckConnected();
			return m_transport.SyncSend( msg_, timeout_ );
		}

		/// <summary>
		/// Send sychronous. Accepts a buffer and size to send. Waits for all data to be sent. Returns
		/// when all data sent or timeout.
		/// </summary>
		/// <param name="buffer_"></param>
		/// <param name="len_"></param>
		/// <param name="timeout_">Timeout in ms, if set to -1 the call will block indefinitely</param>
		/// <returns>The number of bytes sent.</returns>
		public int SyncSend( byte[] buffer_, int len_, int timeout_ )
		{
			CheckConnected();
			// Only the first len_ bytes of buffer_, starting at offset 0, are wrapped and sent.
			return m_transport.SyncSend( new IxraVoByteMessage( buffer_, 0, len_ ), timeout_ );
		}

		/// <summary>
		/// Send asynchronous. Actual transfer may happen before or after call. 
		/// </summary>
		/// <param name="msg_">Message object to send</param>
		/// <param name="state_">Application state passed with send complete notification</param>
		public void AsyncSend( IIxraVoMessage msg_, object state_ )
		{
			CheckConnected();
			m_transport.AsyncSend( msg_, state_ );
		}

		/// <summary>
		/// Send asynchronous. Actual transfer may happen before or after call. 
		/// </summary>
		/// <param name="buffer_">Buffer to send</param>
		/// <param name="len_">Length of buffer to send</param>
		/// <param name="state_">Application state passed with send complete notification</param>
		public void AsyncSend( byte[] buffer_, int len_, object state_ )
		{
			CheckConnected();
			m_transport.AsyncSend( new IxraVoByteMessage( buffer_, 0, len_ ), state_ );
		}

		/// <summary>
		/// Send asynchronous with no application state; the send complete notification carries
		/// null.
		/// </summary>
		/// <param name="buffer_">Buffer to send</param>
		/// <param name="len_">Length of buffer to send</param>
		public void AsyncSend( byte[] buffer_, int len_ )
		{
			AsyncSend( buffer_, len_, null );
		}

		/// <summary>
		/// Begin an asynchronous send. The callback gets the operation to pass to EndSend, whose
		/// result is the number of bytes sent.
		/// </summary>
		public IAsyncResult BeginSend( IIxraVoMessage msg_, AsyncCallback cb_, object state_ )
		{
			CheckConnected();
			// The transport completes into DoneSend, which completes the operation handed out here.
			IxraVoIntAsyncOperation asyncOp = new IxraVoIntAsyncOperation( m_loop, cb_, state_ );
			m_transport.BeginSend( msg_, m_doneSend, asyncOp );
			return asyncOp;
		}

		/// <summary>
		/// Begin an asynchronous send of the first len_ bytes of buffer_.
		/// </summary>
		public IAsyncResult BeginSend( byte[] buffer_, int len_, AsyncCallback cb_, object state_ )
		{
			return BeginSend( new IxraVoByteMessage( buffer_, 0, len_ ), cb_, state_ );
		}

		/// <summary>
		/// Checks if the layer is connected.
		/// </summary>
		protected void CheckConnected()
		{
			// CONNECTED and ESTABLISHED pass; RETRYING, CONNECTING and every other state throw.
			// The check and the transport call are not atomic, so the state may change in between.
			if( !IsConnected )
			{
				throw new IxraVoInvalidOperationException( m_id, "Not connected" );
			}
		}

		/// <summary>
		/// private function to perform cleanup when an async send is complete.
		/// </summary>
		/// <param name="res_">The IAsyncResult object</param>
		protected void DoneSend( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoIntAsyncOperation asyncOp = (IxraVoIntAsyncOperation) res_.AsyncState;

			// call end xxxxx on the result passed to us and if it succeeds
			// then we know our result has been placed and we can call the client.
			// If not then we return an exception.
			try
			{
				// Result is assigned only on success. On failure it keeps its default and the
				// exception is stored instead.
				asyncOp.Result = m_transport.EndSend( res_ );
			}
			catch( Exception e )
			{
				asyncOp.Exception = e;
			}
			asyncOp.OperationDoneNotifyUser();
		}

		/// <summary>
		/// Call to wind up the asynchronous send. Result is number of bytes sent and any other implementation
		/// defined results.
		/// </summary>
		/// <param name="res_"></param>
		/// <returns></returns>
		public int EndSend( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoIntAsyncOperation asyncOp = (IxraVoIntAsyncOperation) res_;
			// EndOperation runs before Result is read, so the count is only taken once the
			// operation has completed.
			asyncOp.EndOperation();

			return asyncOp.Result;

		}

		// ***** Recv/Receive *****
		/// <summary>
		/// Read sychronous. Fills the message buffer. Throws exception on timeout. Blocks until the message
		/// is filled.
		/// </summary>
		/// <param name="msg_">Message to receive a complete message into</param>
		/// <param name="timeout_">Timeout in ms, -1 for unlimited</param>
		/// <returns>The number of bytes read.</returns>
		public int SyncRead( IIxraVoMessage msg_, int timeout_ )
		{
			CheckConnected();
			return m_transport.SyncRead( msg_, timeout_ );
		}

		/// <summary>
		/// Begin an asynchronous read of one message into msg_. Only allowed while reading is
		/// disabled, since the background reader otherwise takes every message.
		/// </summary>
		public IAsyncResult BeginRead( IIxraVoMessage msg_, AsyncCallback cb_, object state_ )
		{
			CheckConnected();
			// The transport completes into DoneRead, which completes the operation handed out here.
			IxraVoIntAsyncOperation asyncOp = new IxraVoIntAsyncOperation( m_loop, cb_, state_ );
			m_transport.BeginRead( msg_, m_doneRead, asyncOp );
			return asyncOp;
		}

		/// <summary>
		/// Local callback for asynchronous read complete.
		/// </summary>
		protected void DoneRead( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoIntAsyncOperation asyncOp = (IxraVoIntAsyncOperation) res_.AsyncState;

			// call end xxxxx on the result passed to us and if it succeeds
			// then we know our result has been placed and we can call the client.
			// If not then we return an exception.
			try
			{
				// As with sends, Result is set only when EndRead succeeds.
				asyncOp.Result = m_transport.EndRead( res_ );
			}
			catch( Exception e )
			{
				asyncOp.Exception = e;
			}
			asyncOp.OperationDoneNotifyUser();
		}

		/// <summary>
		/// Called at the end of the read delegate to ensure that the read
		/// operation has completed and to check for exceptions.
		/// </summary>
		/// <param name="res_"></param>
		/// <returns></returns>
		public int EndRead( IAsyncResult res_ )
		{
			// get the async state and the async operation object we stored it in
			IxraVoIntAsyncOperation asyncOp = (IxraVoIntAsyncOperation)res_;
			asyncOp.EndOperation();

			return asyncOp.Result;

		}

		/// <summary>
		/// Disable reading. Reading of data into messages that have been sent to the OnRead delegated.
		/// Data will still flow if connect, send, receive, sendDone etc events occur.
		/// </summary>
		public void DisableReading()
		{
			m_readingEnabled = false;
	
			// The flag is recorded even when no transport exists yet. The transport is changed
			// only if its setting differs.
			if( m_transport != null && m_transport.ReadingEnabled )
			{
				m_transport.ReadingEnabled = false;
			}
		}

		/// <summary>
		/// Enable reading for this connection. Reading of data into messages that are sent to the
		/// OnRead delegate.
		/// </summary>
		public void EnableReading()
		{
			m_readingEnabled = true;
	
			// Read is driven from transport, but only if it is enabled
			if( m_transport != null && !m_transport.ReadingEnabled )
			{
				m_transport.ReadingEnabled = true;
				m_controllable.Initialize();
			}
		}

		/// <summary>
		/// Return true if reading is enabled.
		/// </summary>
		public bool IsReadingEnabled
		{
			get
			{
				return m_readingEnabled;
			}
		}

		/// <summary>
		/// Return true if connected. This is a synchronized function.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				bool ret;

				// The lock makes both comparisons read the same state value.
				lock( m_stateLock )
				{
					ret = ( IxraVoConnectionStateEnum.CONNECTED == m_state || IxraVoConnectionStateEnum.ESTABLISHED == m_state );
				}
				return ret;
			}
		}

		/// <summary>
		/// Return true if the connection is estalished and
		/// can receive data. established state means connection,
		/// all settings and protocols are achieved.
		/// </summary>
		public bool IsEstablished
		{
			get
			{
				bool ret;

				lock( m_stateLock )
				{
					ret = ( IxraVoConnectionStateEnum.ESTABLISHED == m_state );
				}
				return ret;
			}
		}

		/// <summary>
		/// Return the connection state
		/// </summary>
		public IxraVoConnectionStateEnum State
		{
			get
			{
				IxraVoConnectionStateEnum state;

				lock( m_stateLock )
				{
					state = m_state;
				}

				return state;
			}
		}
		
		/// <summary>
		/// The authentication context for this connection. Not supported by this adapter.
		/// </summary>
		public virtual IIxraVoAuthenticationContext AuthenticationContext
		{
			get
			{
				throw new NotSupportedException( "TransientReconnect is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
			set
			{
				throw new NotSupportedException( "TransientReconnect is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
		}

		/// <summary>
		/// Reparent the connection to use a new loop. Not implemented by this adapter.
		/// </summary>
		/// <param name="loop_"></param>
		public virtual void Reparent( IIxraVoLoop loop_ )
		{
			throw new NotImplementedException( "Reparent is not implemeted in version 2.0." );
		}

		/// <summary>
		/// Address of this connection.
		/// </summary>
		public IIxraVoAddress Address
		{
			get
			{
				// For the moment, get the primary endpoint address of the root layer
				IIxraVoEndPointSetup setup;
				IIxraVoAddress addr;
			
				if( null != m_rootLayer )
				{
					// Only the first IIxraVoEndPointSetup found under the root layer is used. Its
					// endpoint must be a IxraVoTCPEndPoint, or the cast throws.
					setup = (IIxraVoEndPointSetup) m_rootLayer.FindFirstImplementation( typeof( IIxraVoEndPointSetup ));
					if( null != setup )
					{
						addr = ((IxraVoTCPEndPoint) setup.EndPoint).Address;
					}
					else
					{
						addr = null;
					}
				}
				else
				{
					// Before layers are built the address is null.
					addr = null;
				}
				return addr;
			}
		}

		/// <summary>
		/// A line describing this connection: its type, name and state.
		/// </summary>
		public string InfoMessage
		{
			get
			{
				return InstanceType + " " + m_id + ": " + State;
			}
		}

		/// <summary>
		/// Connect time of this connection. DateTime when connect was successfully estalished.
		/// </summary>
		public DateTime ConnectTime
		{
			get
			{
				return m_connectTime;
			}
		}

		/// <summary>
		/// Set an indexed address of this connection. The caller must call connected to mandate that the
		/// address is connected. Index must be unique. The default indexes are PRIMARY_INDEX, SECONDARY_INDEX, TERTIARY_INDEX.
		/// </summary>
		/// <param name="index_"></param>
		/// <param name="address_"></param>
		public void SetAddress( int index_, IIxraVoAddress address_ )
		{
			m_endPointList.SetAddress( index_, address_ );
		}

		/// <summary>
		/// Get an indexed address of this connection.
		/// </summary>
		/// <param name="index_"></param>
		/// <returns></returns>
		public IIxraVoAddress GetAddress( int index_ )
		{
			return m_endPointList.GetAddress( index_ );
		}

		/// <summary>
		/// Primary address of this connection. Sets address for primary index.
		/// </summary>
		public IIxraVoAddress PrimaryAddress
		{
			get
			{
				return m_endPointList.Primary;
			}
			set
			{
				m_endPointList.Primary = value;
			}
		}

		/// <summary>
		/// Secondary address of this connection. Sets address for secondary index.
		/// </summary>
		public IIxraVoAddress BackupAddress
		{
			get
			{
				return m_endPointList.Secondary;
			}
			set
			{
				m_endPointList.Secondary = value;
			}
		}

		/// <summary>
		/// Controls the failback mechanism. Currently not implemented.
		/// </summary>
		public IxraVoFailBackEnum FailBack
		{
			get
			{
				throw new NotImplementedException( "Failback is not implemented in Version 2.0.0" );
			}
			set
			{
				throw new NotImplementedException( "Failback is not implemented in Version 2.0.0" );
			}
		}

		/// <summary>
		/// The number of disconnections loops completed before moving to the backup address. Currently not implemented.
		/// </summary>
		public int MaxDisconnects
		{
			get
			{
				throw new NotImplementedException( "MaxDisconnects for failback is not supported in version 2.0.0" );
			}
			set
			{
				throw new NotImplementedException( "MaxDisconnects for failback is not supported in version 2.0.0" );
			}
		}

		/// <summary>
		/// Sets/Gets the maximum number of retries the connection will attempt before going to
		/// the disconnected state. Default is INFINITE_RETRIES.
		/// </summary>
		public int MaxRetries
		{
			get
			{
				return m_maxRetries;
			}
			set
			{
				// Before a retry controller exists, only the field is updated.
				m_maxRetries = value;
				if( null != m_retry )
				{
					m_retry.MaxRetries = m_maxRetries;
				}
			}
		}

		/// <summary>
		/// Enables or disables retries after a connection failure or disconnection. When
		/// setting the flag, the retrying operation will be affected if the connection is 
		/// in the retry state.
		/// </summary>
		public virtual bool RetryFlag
		{
			get
			{
				return m_doRetry;
			}
			set
			{
				// As with MaxRetries, without a controller only the field changes.
				m_doRetry = value;
				if( null != m_retry )
				{
					if( m_doRetry )
					{
						m_retry.Retrying = IxraVoRetryEnum.ENABLED;
					}
					else
					{
						m_retry.Retrying = IxraVoRetryEnum.DISABLED;
					}
				}
			}
		}

		/// <summary>
		/// The maximum number of milliseconds to attempt a retry. If MaxRetryTime ms expires
		/// the retry routine exits through its error path and disconnects. Default is DEFAULT_MAX_RETRY_TIME
		/// </summary>
		public virtual long MaxRetryTime
		{
			get
			{
				return m_maxRetryTime;
			}
			set
			{
				m_maxRetryTime = value;
				if( null != m_retry )
				{
					// Milliseconds are converted to a TimeSpan; for example, 30000 becomes 30
					// seconds.
					m_retry.MaximumTimeOut = TimeSpan.FromMilliseconds( m_maxRetryTime );
				}
			}
		}

		/// <summary>
		/// The current retry time out in milliseconds, or 0 if there is no retry controller.
		/// </summary>
		public long RetryTime
		{
			get
			{
				// The cast truncates the fractional milliseconds: a timeout of 1500.7 ms reads as
				// 1500. Without a controller the value is 0.
				return ( null == m_retry ) ? 0 : (long)m_retry.CurrentTimeOut.TotalMilliseconds;
			}

			set
			{
				throw new NotSupportedException( "RetryTime setter is not supported in version 2.0" );
			}
		}

		/// <summary>
		/// Configure the socket to send a keep alive. A read fails and the connection
		/// disconnects after a timeout or if after a keep-alive packet is sent, gets an ack.
		/// The time for this can be configured in the O/S, and is generally around
		/// 5-10 mins.
		/// </summary>
		public bool KeepAlive
		{
			get
			{
				return m_keepAlive;
			}
			set
			{
				// The socket is touched only when the value actually changes. Before the socket
				// exists, only the field is set.
				if( value != m_keepAlive )
				{
					m_keepAlive = value;
					// If the socket is created then configure it.
					if( null != m_socket )
					{
						ConfigureKeepAlive( m_socket );
					}
				}
			}
		}

		/// <summary>
		/// Turns keep-alive on or off on the passed socket
		/// </summary>
		/// <param name="socket_">The socket to set keep-alive option onto</param>
		protected void ConfigureKeepAlive( IxraVoSocket socket_ )
		{
			if( m_keepAlive )
			{
				// A value of 1 turns SO_KEEPALIVE on and 0 turns it off.
				socket_.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1 );
			}
			else
			{
				socket_.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 0 );
			}
		}

		/// <summary>
		/// This connection proxy. This can be set only at construction. Setting it to 
		/// another proxy will have no effect on any connected and/or activated connection.
		/// </summary>
		public IIxraVoProxy Proxy
		{
			get
			{
				return m_proxy;
			}
			set
			{
				// Only a IxraVoAbstractProxy or null is accepted; any other implementation throws
				// InvalidCastException.
				m_proxy = (IxraVoAbstractProxy) value;
			}
		}

		/// <summary>
		/// Enables or disables tapping on this connection. Tapping makes all or a selection of messages
		/// sent and received available to an monitoring component.
		/// </summary>
		public bool Tapping
		{
			get
			{
				return m_tapping;
			}
			set
			{
				m_tapping = value;
				// m_tap is created by the loop-taking constructors, so the tap layer is updated
				// whenever one of them was used.
				if( null != m_tap )
				{
					if( m_tapping )
					{
						m_tap.TapOption = IxraVoTapLayerOptionEnum.ENABLED;
					}
					else
					{
						m_tap.TapOption = IxraVoTapLayerOptionEnum.DISABLED;
					}
				}
			}
		}

		/// <summary>
		/// Returns the native underlying socket.
		/// </summary>
		public Socket Socket
		{
			get
			{
				return m_socket.Socket;
			}
		}

		/// <summary>
		/// Return the underlying Net Loop associated with this connection.
		/// </summary>
		public IIxraVoLoop NetLoop
		{
			get
			{
				return m_loop;
			}
		}

		/// <summary>
		/// Get or Sets the name of this connection. Connections must have a unique name to enable a proxy connection
		/// to be constructed successfully. If the name is not set, a default name will be created for it. The 
		/// name is essentially an ID. Do not use spaces in the name or it cannot be saved successfully.
		/// </summary>
		public IxraVoID Name
		{
			get
			{
				return m_id;
			}
			set
			{
				// m_config.ID is kept in step with m_id, so the layers see the new name.
				m_id = value;
				m_config.ID = m_id;
			}
		}

		/// <summary>
		/// Return true if transient connection, that is connections that move between address on failure, enabled.
		/// </summary>
		public virtual bool TransientReconnect
		{
			get
			{
				throw new NotSupportedException( "TransientReconnect is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
			set
			{
				throw new NotSupportedException( "TransientReconnect is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
		}

		/// <summary>
		/// The base time out for a transient connection. Only applies with transient connections.
		/// </summary>
		public virtual TimeSpan TransientReconnectSpan
		{
			get
			{
				throw new NotSupportedException( "TransientReconnectSpan is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
			set
			{
				throw new NotSupportedException( "TransientReconnectSpan is not supported in IxraVoAbstractLayersConnectionAdapter." );
			}
		}


		// ****** Event Handlers ******

		/// <summary>
		/// OnTap event handler.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void OnTapInvoked( object sender_, IxraVoTapLayerEventArgs args_ )
		{
			bool isRead = true;

			// Only SEND is reported as outgoing; every other tap type is reported as a read.
			if( IxraVoTapTypeEnum.SEND == args_.TapType )
			{
				isRead = false;
			}

			// Alloc a message
			IxraVoByteMessage message = new IxraVoByteMessage();
			// The message covers the whole Data array, from offset 0 to Data.Length.
			message.SetBytes( args_.Data, 0, args_.Data.Length );

			// The remote address must be a IxraVoTCPEndPoint, or the cast throws
			// InvalidCastException.
			IxraVoTCPEndPoint remoteAddr = (IxraVoTCPEndPoint)args_.RemoteAddress;
			IxraVoInetAddress addr = remoteAddr.Address;

			TapNotify( message, addr, isRead );
		}

		/// <summary>
		/// Notify of tap activity on the connection
		/// </summary>
		/// <param name="message_"></param>
		/// <param name="addr_"></param>
		/// <param name="isRead_"></param>
		protected void TapNotify( IIxraVoMessage message_, IIxraVoAddress addr_, bool isRead_ )
		{
			// Events are dropped here while tapping is off, whatever the tap layer's own option
			// says.
			if( m_tapping )
			{
				m_loop.DispatchCallbackWithState( m_syncedTapNotify, new IxraVoTapEventArgs( m_id, addr_, message_, isRead_ ) );
			}
		}

		/// <summary>
		/// Synchronized tap notification to client
		/// </summary>
		/// <param name="state_"></param>
		protected void SyncedTapNotify( object state_ )
		{
			// The delegate is copied to a local so that a subscriber removed between the null
			// check and the call cannot cause a NullReferenceException.
			IxraVoTapDelegate tapDel = m_onTap;
			if( null != tapDel )
			{
				tapDel( m_callAs, (IxraVoTapEventArgs) state_ );
			}
		}

		/// <summary>
		/// OnError event handler. Called on all errors. Will come
		/// from the sync or async framework.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void OnErrorInvoked( object sender_, IxraVoErrorEventArgs args_ )
		{
			ErrorNotify( args_.Error, args_.Exception, args_.State );
		}

		/// <summary>
		/// Notification of Error event.
		/// </summary>
		/// <param name="error_"></param>
		protected void ErrorNotify( IxraVoConnectionErrorEnum error_ )
		{
			ErrorNotify( error_, null, null );
		}

		/// <summary>
		/// Notification of a connection error.
		/// </summary>
		/// <param name="error_"></param>
		/// <param name="exception_"></param>
		/// <param name="state_"></param>
		protected void ErrorNotify( IxraVoConnectionErrorEnum error_, Exception exception_, object state_ )
		{
			// When already on the loop thread the handler is called inline, so OnError subscribers
			// run inside the caller's stack. Otherwise the error is queued like the other events.
			if( m_loop.InvokeRequired )
			{
				m_loop.DispatchCallbackWithState( m_syncedErrorNotify, new IxraVoErrorEventArgs( m_id, error_, exception_, state_ ) );
			}
			else
			{
				SyncedErrorNotify( new IxraVoErrorEventArgs( m_id, error_, exception_, state_ ) );
			}
		}

		/// <summary>
		/// Synchronized function for client notification of an error.
		/// </summary>
		/// <param name="state_"></param>
		protected void SyncedErrorNotify( object state_ )
		{
			IxraVoErrorDelegate errDel = m_onError;
			if( null != errDel )
			{
				errDel( m_callAs, (IxraVoErrorEventArgs)state_ );
			}
		}

		
		/// <summary>
		/// OnRead event handler.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void OnReadDone( object sender_, IxraVoReadEventArgs args_ )
		{
			// The unsynchronised handler runs first, on the transport's thread, with this as
			// sender rather than m_callAs. The same args_ instance is then queued for OnRead, so a
			// change made by one handler is seen by the other.
			IxraVoReadDelegate sync = m_onUnSynchronisedRead;

			if( null != sync )
			{
				sync( this, args_ );
			}

			m_loop.DispatchCallbackWithState( m_syncedReadNotify, args_ );
		}

		/// <summary>
		/// Synchronized read done event for application performance
		/// monitoring.
		/// </summary>
		/// <param name="state_"></param>
		protected void SyncedReadNotify( object state_ )
		{
			IxraVoReadDelegate readDel = m_onRead;
			if( null != readDel )
			{
				readDel( m_callAs, (IxraVoReadEventArgs) state_ );
			}
		}

		/// <summary>
		/// Async send done private event handler.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void AsyncSendDone( object sender_, IxraVoSendDoneEventArgs args_ )
		{
			m_loop.DispatchCallbackWithState( m_syncedDoneSendNotify, args_ );
		}

		/// <summary>
		/// Synchronous send done event for application
		/// performance monitoring.
		/// </summary>
		/// <param name="state_"></param>
		protected void SyncedDoneSendNotify( object state_ )
		{
			IxraVoSendDoneDelegate del = m_onSendDone;
			if( null != del )
			{
				del( m_callAs, (IxraVoSendDoneEventArgs)state_ );
			}
		}

		/// <summary>
		/// Connect notify. Do this by writing a msg to the loop to get to the loop message queue. wen
		/// that returns to application control invoke the application callback.
		/// </summary>
		/// <param name="state_"></param>
		protected void ConnectNotify( object state_ )
		{
			m_loop.DispatchCallbackWithState( m_syncedConnectNotify, state_ );
		}

		/// <summary>
		/// Synchronized connect function to call client.
		/// </summary>
		/// <param name="state_"></param>
		protected void SyncedConnectNotify( object state_ )
		{
			IxraVoConnectDelegate connDel = m_onConnect;
			if( null != connDel )
			{
				connDel( m_callAs, new IxraVoConnectEventArgs( m_id, state_ ) );
			}
		}

		/// <summary>
		/// This runs on the calling thread rather than through the loop, unlike the other
		/// notifications. The state is read through the locked State property.
		/// </summary>
		protected virtual void NotifyState()
		{
			IxraVoConnectionStateEnum state = State;
			IxraVoStateDelegate stateDel = m_onState;
			if( null != stateDel )
			{
				stateDel( m_callAs, new IxraVoStateEventArgs( m_id, state ) );
			}
		}


		/// Internals
		/// <summary>
		/// Private callback handler for connection state changed events from the
		/// connection layer.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void OnConnectionStateChanged( object sender_, IxraVoConnectionLayerEventArgs args_ )
		{
			// Updates to m_state and m_connected happen together under the lock, and the events
			// are only queued to the loop from inside it. NotifyState runs after the lock is
			// released, so OnState handlers execute without m_stateLock held.
			lock( m_stateLock )
			{
				if( args_.State == IxraVoConnectionLayerStateEnum.DISCONNECTED )
				{
					m_state = IxraVoConnectionStateEnum.DISCONNECTED;

					// If connected then notify disconnect event to layers above
					if( m_connected )
					{
						m_connected = false;
						DisconnectNotify( m_asyncConnectObj );
					}
					else if( m_maxRetriesReached )
					{
						// The flag is cleared here, so one max-retries episode yields exactly one
						// disconnect notification.
						m_maxRetriesReached = false;
						DisconnectNotify( m_asyncConnectObj );
					}
				}
				else if( args_.State == IxraVoConnectionLayerStateEnum.ESTABLISHED )
				{
					m_state = IxraVoConnectionStateEnum.ESTABLISHED;
					m_connected = true;                
					m_connectTime = DateTime.Now;
					ConnectNotify( m_asyncConnectObj );
				}
				else if( args_.State == IxraVoConnectionLayerStateEnum.ESTABLISHING )
				{
					m_state = IxraVoConnectionStateEnum.CONNECTING;
					// Clearing m_connected on CONNECTING means a DISCONNECTED that follows a
					// failed reconnect attempt does not raise a second OnDisconnect.
					m_connected = false;                
				}
			}

			// Notify the connection state of the entire connection into a state changed
			// event.
			NotifyState();  
		}

		/// <summary>
		/// Called when the retry state is set in the retry controller.
		/// When retrying, the retry and state delegates are called.
		/// </summary>
		/// <param name="sender_"></param>
		/// <param name="args_"></param>
		protected void OnRetryStateChanged( object sender_, IxraVoRetryControllerEventArgs args_ )
		{
			// Determine whether currently retrying and notify state change if required
			if( args_.State == IxraVoRetryControllerStateEnum.RETRYING )
			{
				lock( m_stateLock )
				{
					m_state = IxraVoConnectionStateEnum.RETRYING;
					// Check wether maximum retries set, and if so whether it has been reached
					if( m_retry.RetryCount == m_retry.MaxRetries )
					{
						// Set flag so that disconnect delegate will be called in connection state changed
						// delegate. This is required as this controller may be detecting a timeout and 
						// doesn't otherwise have any way of knowing that there was an existing connection.
						m_maxRetriesReached = true;
					}
				}

				// Retry is queued before the state notification, and only the RETRYING controller
				// state produces either event.
				NotifyRetry();
				NotifyState();
			}
		}

		protected void SyncedRetryNotify( object state_ )
		{
			IxraVoRetryDelegate retryDel = m_onRetry;
			if( null != retryDel )
			{
				retryDel( m_callAs, (IxraVoRetryEventArgs)state_ );
			}
		}

		protected void NotifyRetry()
		{
			m_loop.DispatchCallbackWithState( m_syncedRetryNotify, new IxraVoRetryEventArgs( m_id ) );
		}

		protected void DisconnectNotify( object state_ )
		{
				m_loop.DispatchCallbackWithState( m_syncedDisconnectNotify, state_ );
		}

		protected void SyncedDisconnectNotify( object state_ )
		{
			IxraVoDisconnectDelegate disDel = m_onDisconnect;
			if( null != disDel )
			{
				disDel( m_callAs, new IxraVoDisconnectEventArgs( m_id, state_ ) );
			}
		}

		protected void OnTransientReconnectInvoked( object sender_, IxraVoTransientReconnectEventArgs args_ )
		{
			TransientReconnectNotify();
		}

		protected void TransientReconnectNotify()
		{
			// The callback is queued only when a subscriber exists at this moment.
			if( null != m_onTransientReconnect )
			{
				m_loop.DispatchCallback( m_syncedTransientReconnectNotify );
			}
		}

		protected void SyncedTransientReconnectNotify()
		{
			IxraVoTransientReconnectDelegate del = m_onTransientReconnect;
			if( null != del )
			{
				del( m_callAs, new IxraVoTransientReconnectEventArgs( m_id ) );
			}
		}

		protected void OnTransientDisconnectInvoked( object sender_, IxraVoTransientDisconnectEventArgs args_ )
		{
			TransientDisconnectNotify();
		}

		protected void TransientDisconnectNotify()
		{
			if( null != m_onTransientDisconnect )
			{
				m_loop.DispatchCallback( m_syncedTransientDisconnectNotify );
			}
		}

		protected void SyncedTransientDisconnectNotify()
		{
			IxraVoTransientDisconnectDelegate del = m_onTransientDisconnect;
			if( null != del )
			{
				del( m_callAs, new IxraVoTransientDisconnectEventArgs( m_id ) );
			}
		}

		protected void OnTransientRetryInvoked( object sender_, IxraVoTransientRetryEventArgs args_ )
		{
			TransientRetryNotify();
		}

		protected void TransientRetryNotify()
		{
			if( null != m_onTransientRetry )
			{
				m_loop.DispatchCallback( m_syncedTransientRetryNotify );
			}
		}

		protected void SyncedTransientRetryNotify()
		{
			IxraVoTransientRetryDelegate del = m_onTransientRetry;
			if( null != del )
			{
				del( m_callAs, new IxraVoTransientRetryEventArgs( m_id ) );
			}
		}

		// ****** Dispose ******
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// This is the execute once Dispose function. No resurrection is possible since the loop is
		/// stopped at the last call to close.
		/// </summary>
		/// <param name="explicitDispose_"></param>
		protected virtual void Dispose( bool explicitDispose_ )
		{
			if( explicitDispose_ )
			{
				// CompareExchange lets only the first caller move from RUNNING to DISPOSED, so
				// Close runs once even when Dispose is called concurrently. Dispose(false) does
				// nothing.
				int wasDisposed = Interlocked.CompareExchange( ref m_isDisposed, DISPOSED, RUNNING );
				if( RUNNING == wasDisposed )
				{
					Close();
				}
			}
		}
	}
}
