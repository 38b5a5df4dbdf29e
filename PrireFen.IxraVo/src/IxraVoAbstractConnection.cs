/*
 * Abstract base for a network connection that stores connection state, retry and reconnect
 * settings, and optional proxy, encryption, authentication and session objects, while leaving
 * connecting, sending, reading and closing to subclasses. A subclass calls InitAbstractConnection
 * once it is connected; that sets the state to CONNECTED under m_stateLock and then raises
 * OnState. The State, IsConnected and IsEstablished getters read m_state under the same lock.
 * Dispose uses an interlocked flag so that the abstract Close runs at most once, and only on an
 * explicit Dispose. The FailBack setter rejects FAILBACK_TO_PRIMARY while a proxy or encryption is
 * set.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using System.Windows.Forms;

namespace PrireFen.IxraVo
{
	// IxraVoAbstractConnection
	[System.Obsolete(  "Version 2.0: Deprecated.  Use IxraVoAbstractLayersConnectionAdapter instead."  )]
	public abstract class IxraVoAbstractConnection : IIxraVoConnection, IIxraVoSecurable, IIxraVoConnectable2, IIxraVoConnectable, IDisposable {
		
		// Event Handlers
		
		public abstract event IxraVoReadDelegate OnRead;
		public abstract event IxraVoDisconnectDelegate OnDisconnect;
		public abstract event IxraVoRetryDelegate OnRetry;
		public abstract event IxraVoErrorDelegate OnError;
		public abstract event IxraVoTapDelegate OnTap;
		public abstract event IxraVoConnectDelegate OnConnect;
		public abstract event IxraVoSendDoneDelegate OnSendDone;
		public abstract event IxraVoTransientReconnectDelegate OnTransientReconnect;
		public abstract event IxraVoTransientDisconnectDelegate OnTransientDisconnect;
		public abstract event IxraVoTransientRetryDelegate OnTransientRetry;

		/// <summary>
		/// OnState is the only event this class implements itself, and NotifyState is the only
		/// place that raises it.
		/// </summary>
		public event IxraVoStateDelegate OnState;
				
		/// <summary>
		/// These are the two values of m_isDisposed, which Dispose swaps with
		/// Interlocked.CompareExchange.
		/// </summary>
		protected const int DISPOSED = 1; // Required by Dispose pattern
		protected const int RUNNING = 0;
		
		protected IIxraVoLoop m_loop;
		protected IxraVoID m_id;
		/// <summary>
		/// Only m_state is read and written under this lock; the other fields here are plain reads
		/// and writes.
		/// </summary>
		protected object m_stateLock = new Object();
		protected IxraVoConnectionStateEnum m_state;
		protected DateTime m_connectTime;
		
		/// <summary>
		/// Defaults: retrying is on, with up to 15 retries, a retry time of 5000 and a max retry
		/// time of 10000, in whatever unit subclasses use.
		/// </summary>
		protected bool m_doRetry = true;
		protected IxraVoFailBackEnum m_failBack = IxraVoFailBackEnum.MAINTAIN_CONNECTION;
		protected int m_maxRetries = 15;
		protected int m_numRetries = 0;
		/// <summary>
		/// By default the number of disconnects is INFINITE_DISCONNECTS rather than a fixed count.
		/// </summary>
		protected int m_maxDisconnects = IxraVoConnectionConstants.INFINITE_DISCONNECTS;
		protected int m_numDisconnects = 0;
		protected long m_retryTime = 5000;
		protected long m_failbackTime = 0;
		protected long m_maxRetryTime = 10000;
		protected long m_transientRetryTime = 1000;
		
		protected bool m_transientReconnect = true;
		protected TimeSpan m_transientReconnectSpan = new TimeSpan ( 0, 0, 15 ); /* 15 seconds */
		protected IIxraVoAuthenticationContext m_authenticationContext = null;
		protected IIxraVoEncryptionEstablisher m_encryption = null;  /* May be null */
		protected IIxraVoProxy m_proxy = null; /* May be null */
		protected IIxraVoSessionEstablisher m_sessionEstablisher = null;
		
		// Reset Timers
		protected void ResetTimers ()
		{
			// Both values become zero, so a RetryTime of 5000, whether default or set through the
			// property, reads as 0 afterwards.
			m_retryTime = m_failbackTime = 0;
		}


		/// <summary>
		/// Declared as int rather than bool so that Interlocked.CompareExchange can test and set it
		/// in one atomic step.
		/// </summary>
		protected int m_isDisposed = RUNNING;
		
		// Call as
		protected object m_callAs = null;

		// Destructor
		~IxraVoAbstractConnection ()
		{
			// Passes false, so a finalizer never calls Close.
			Dispose ( false );
		}

		/// <summary>
		/// Subclasses call this once the link is up; it leaves IsConnected true and IsEstablished
		/// false.
		/// </summary>
		protected void InitAbstractConnection ( )
		{
			lock ( m_stateLock )
			{
				// CONNECTED makes IsConnected true, but IsEstablished stays false until the state
				// becomes ESTABLISHED.
				m_state = IxraVoConnectionStateEnum.CONNECTED;
			}
			// Runs after the lock is released, so OnState handlers run without m_stateLock held.
			NotifyState();
		}
		
		// Virtual method
		protected virtual void NotifyState () {
			// With no subscribers nothing is raised; otherwise handlers receive m_callAs as
			// sender, plus the id and current state in the event args.
			if ( OnState != null )
			{
				OnState(m_callAs,new IxraVoStateEventArgs ( m_id , m_state ));
			}
		}
		
		public object CallAs {
			get {
				return m_callAs;
			}
			set {
				m_callAs = value;
			}
		}

		// Proxy
		public IIxraVoProxy Proxy {
			get {
				return m_proxy;
			}
			set {
				m_proxy = value;
			}
		}
		
		// Encryption
		public IIxraVoEncryptionEstablisher Encryption {
			get {
				return m_encryption;
			}
			set {
				m_encryption = value;
			}
		}

		public IIxraVoAuthenticationContext AuthenticationContext {
			get {
				return m_authenticationContext;
			}
			set {
				m_authenticationContext = value;
			}
		}

		public virtual IIxraVoSessionEstablisher SessionEstablisher {
			get {
				return m_sessionEstablisher;
			}
			set {
				m_sessionEstablisher = value;
			}
		}

		// Dispose
		public void Dispose ()
		{
			// Suppressing finalization after the explicit dispose stops the finalizer from later
			// calling Dispose(false).
			Dispose ( true );
			GC.SuppressFinalize ( this );
		}
		
		// Virtual dispose method
		protected virtual void Dispose ( bool explicitDispose_ )
		{
			// The finalizer path (false) does nothing in this base class.
			if ( true == explicitDispose_ )
			{
				// Only the first caller sees RUNNING (0) and runs Close. For example, a second or
				// concurrent Dispose gets oldValue 1 (DISPOSED) and returns without closing again.
				int oldValue = System.Threading.Interlocked.CompareExchange ( ref m_isDisposed , DISPOSED ,  RUNNING );
				if ( oldValue == RUNNING )
				{
					Close();
				}
			}
		}
		

		/// <summary>
		/// The synchronous, event-driven and Begin/End connect forms are all left to subclasses;
		/// overloads without an address presumably use the stored addresses.
		/// </summary>
		public abstract void SyncConnect ();
		public abstract void SyncConnect ( IIxraVoAddress address_ );
		public abstract void AsyncConnect ( object state_ );
		public abstract void AsyncConnect ( IIxraVoAddress address_ , object state_ );
		public abstract IAsyncResult BeginConnect (IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_ );
		public abstract IAsyncResult BeginConnect (AsyncCallback cb_, object state_);
		public abstract IAsyncResult BeginConnect (bool doRetry_, AsyncCallback cb_, object state_);
		public abstract IAsyncResult BeginConnect (IIxraVoAddress addr_, AsyncCallback cb_, object state_);
		public abstract IAsyncResult BeginConnect (IIxraVoAddress addr_, IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_);
		public abstract IAsyncResult BeginConnect (IIxraVoAddress addr_, bool doRetry_, AsyncCallback cb_, object state_);
		public abstract void EndConnect (IAsyncResult res_);
		/// <summary>
		/// Close is reached from Dispose(true) once per object, but subclasses and callers may also
		/// call it directly.
		/// </summary>
		public abstract void Close ();
		public abstract void Reparent ( IIxraVoLoop loop_ );
		
		// Connect Time
		public DateTime ConnectTime {
			get {
				return m_connectTime;
			}
		}

		/// <summary>
		/// The value is copied under the lock so the returned state is a consistent snapshot,
		/// though it can change right after.
		/// </summary>
		public IxraVoConnectionStateEnum State {
			get {
				IxraVoConnectionStateEnum res;
				lock (m_stateLock) {
					res = m_state;
				}
				return res;
			}
		}
		
		// Retry Flag
		public bool RetryFlag {
			get {
				return m_doRetry;
			}
			set {
				m_doRetry = value;
			}
		}
		
		// Retry Time
		public long RetryTime {
			get {
				return m_retryTime;
			}
			set {
				m_retryTime = value;
			}
		}
		
		// Max Retry Time
		public long MaxRetryTime {
			get {
				return m_maxRetryTime;
			}
			set {
				m_maxRetryTime = value;
			}
		}
		
		// Max Retries
		public int MaxRetries {
			get {
				return m_maxRetries;
			}
			set {
				m_maxRetries = value;
			}
		}

		// Max Disconnects
		public int MaxDisconnects {
			get {
				return m_maxDisconnects;
			}
			set {
				m_maxDisconnects = value;
			}
		}
		
		// Name
		public IxraVoID Name {
			get {
				return m_id;
			}
			set {
				m_id = value;
			}
		}
		
		// Net Loop
		public IIxraVoLoop NetLoop {
			get {
				return m_loop;
			}
		}


		/// <summary>
		/// True in both CONNECTED and ESTABLISHED; every other state reads as not connected.
		/// </summary>
		public bool IsConnected {
			get {
				bool ret;
				lock (m_stateLock) {
					// A connection counts as connected in both the CONNECTED and the ESTABLISHED
					// states.
					ret = (IxraVoConnectionStateEnum.CONNECTED == m_state) || (IxraVoConnectionStateEnum.ESTABLISHED == m_state);
				}
				return ret;
			}
		}

		public bool IsEstablished {
			get {
				bool ret;
				lock (m_stateLock) {
					ret =  (IxraVoConnectionStateEnum.ESTABLISHED == m_state) ;
				}
				return ret;
			}
		}
		
		
		// Fail back
		public IxraVoFailBackEnum FailBack {
			get {
				return m_failBack;
			}
			set
			{
				// The check uses Proxy and Encryption as they stand at assignment time. For
				// example, with a proxy set, assigning FAILBACK_TO_PRIMARY throws and m_failBack
				// keeps its old value, while MAINTAIN_CONNECTION is accepted.
				if ( ( null != Proxy || null != Encryption ) && IxraVoFailBackEnum.FAILBACK_TO_PRIMARY == value ) {
					throw new IxraVoException ( Name , "Can't use failback with Proxy or Encryption" );
				}
				m_failBack = value;
			}
		}
		
		// Send , Blocking
		public abstract int SyncRead ( IIxraVoMessage message_ , int timeOutMillis_ );
		public abstract int SyncSend ( IIxraVoMessage message_, int timeOutMillis_ );
		public abstract int SyncSend ( byte [] message_ , int size_ , int timeOutMillis_ );

		// Send , Non Blocking
		public abstract void AsyncSend ( IIxraVoMessage message_ , object state_ );
		public abstract void AsyncSend ( byte [] message_ , int size_ , object state_ );
		
		// Send , Non Blocking
		public abstract IAsyncResult BeginSend ( IIxraVoMessage message_, AsyncCallback cb_ , object state_ );
		public abstract IAsyncResult BeginSend ( byte[] message_ , int size_ , AsyncCallback cb_ , object state_ );
		public abstract int  EndSend ( IAsyncResult res_ );

		// Receive
		public abstract IAsyncResult BeginRead ( IIxraVoMessage message_, AsyncCallback cb_,object state_ ) ;
		/// <summary>
		/// EndRead and EndSend complete the IAsyncResult returned by the matching Begin call.
		/// </summary>
		public abstract int EndRead ( IAsyncResult res_ );

		// Get/Set Address
		public abstract IIxraVoAddress GetAddress ( int index_ );
		public abstract void SetAddress ( int index_ , IIxraVoAddress address_ );
		
		// Address of current connection
		public abstract IIxraVoAddress Address { get; }
		
		// Primary/Backup addresses
		public abstract IIxraVoAddress PrimaryAddress { get; set; }
		public abstract IIxraVoAddress BackupAddress { get; set; }
		
		// Info Message
		public abstract string InfoMessage {
			get ;
		}
		
		// Connection Socket
		public abstract System.Net.Sockets.Socket Socket {
			get; 
		}
		
		// Enable / Disable Read
		public abstract void EnableReading ();
		public abstract void DisableReading ();
		
		// Reading enabled
		public abstract bool IsReadingEnabled {
			get;
		}
		
		// Tap Flag
		public abstract bool Tapping {
			get;
			set;
		}
		
		// KeepAlive
		public abstract bool KeepAlive {
			get;
			set;
		}
		
		// Transient fail reconnect
		public bool TransientReconnect {
			// Transient reconnect defaults to on with a 15-second span; these accessors store
			// values without validation.
			get {
				return m_transientReconnect;
			}
			set {
				m_transientReconnect = value;
			}
		}

		// Transient fail reconnect time span
		public TimeSpan TransientReconnectSpan {
			get {
				return m_transientReconnectSpan;
			}
			set {
				m_transientReconnectSpan = value;
			}
		}

}
}
