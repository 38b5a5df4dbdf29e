/*
 * Exposes a client surface in which every event, method and property forwards to the adapter
 * returned by the abstract Connection property, so a subclass only has to supply that adapter.
 * Event accessors subscribe handlers directly on the adapter and store nothing here. Connecting
 * comes in three forms: AsyncConnect, the blocking SyncConnect, and BeginConnect paired with
 * EndConnect. Each form passes its arguments on unchanged. Address, retry, failback,
 * authentication, proxy, transient-reconnect and keep-alive settings are also read and written on
 * the adapter, so this class holds no state of its own.
 */
using System;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// This class is the base class for creating convenient classes for
    /// using the IxraVo framework by providing all the "interesting" API
    /// functions wrapped in general application classes such as IxraVoTcpClient
    /// or IxraVoTcpServer.
    /// </summary>
    public abstract class IxraVoAbstractClient : IIxraVoSecurable, IIxraVoConnectable2, IIxraVoConnectable
    {
        /// <summary>
        /// Every member below reads this property on each call, so it must return a non-null
        /// adapter before any event is subscribed or any method is called, or a
        /// NullReferenceException results. If it returns a different adapter later, handlers and
        /// settings applied earlier stay on the earlier one.
        /// </summary>
        protected abstract IxraVoAbstractLayersConnectionAdapter Connection { get; }

        public event IxraVoDisconnectDelegate OnDisconnect
        {
            // The handler goes straight onto the adapter; no handler list is kept here. Removal
            // therefore only works while Connection still returns the same adapter that received
            // the add. The same holds for every event below.
            add { Connection.OnDisconnect += value; }
            remove { Connection.OnDisconnect -= value; }
        }

        public event IxraVoRetryDelegate OnRetry
        {
            add { Connection.OnRetry += value; }
            remove { Connection.OnRetry -= value; }
        }

        public event IxraVoErrorDelegate OnError
        {
            add { Connection.OnError += value; }
            remove { Connection.OnError -= value; }
        }

        public event IxraVoStateDelegate OnState
        {
            add { Connection.OnState += value; }
            remove { Connection.OnState -= value; }
        }

        public event IxraVoConnectDelegate OnConnect
        {
            add { Connection.OnConnect += value; }
            remove { Connection.OnConnect -= value; }
        }
        
        public event IxraVoTransientReconnectDelegate OnTransientReconnect
        {
            add { Connection.OnTransientReconnect += value; }
            remove { Connection.OnTransientReconnect -= value; }
        }
        
        public event IxraVoTransientDisconnectDelegate OnTransientDisconnect
        {
            add { Connection.OnTransientDisconnect += value; }
            remove { Connection.OnTransientDisconnect -= value; }
        }
        
        public event IxraVoTransientRetryDelegate OnTransientRetry
        {
            add { Connection.OnTransientRetry += value; }
            remove { Connection.OnTransientRetry -= value; }
        }

        /// <summary>
        /// Has no steps, so calling it or not makes no difference to this class.
        /// </summary>
        protected void InitAbstractClient()
        {
            // Nothing to do...
        }

        /// <summary>
        /// This overload passes no address, so the adapter decides where to connect.
        /// </summary>
        public void AsyncConnect(object state_)
        {
            Connection.AsyncConnect(state_);
        }
        
        public void AsyncConnect(IIxraVoAddress address_, object state_)
        {
            Connection.AsyncConnect(address_, state_);
        }

        public void SyncConnect()
        {
            Connection.SyncConnect();
        }

        public void SyncConnect(IIxraVoAddress address_)
        {
            Connection.SyncConnect(address_);
        }

        /// <summary>
        /// These overloads follow the IAsyncResult pattern. The returned result must be handed to
        /// EndConnect, which forwards it to the same adapter to finish the connect. The overloads
        /// differ only in the optional address, authentication context or retry flag they pass
        /// along.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(cb_, state_);
        }
        
        public IAsyncResult BeginConnect(IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(security_, cb_, state_);
        }
        
        public IAsyncResult BeginConnect(bool doRetry_, AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(doRetry_, cb_, state_);
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(address_, cb_, state_);
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(address_, security_, cb_, state_);
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_)
        {
            return Connection.BeginConnect(address_, doRetry_, cb_, state_);
        }

        public void EndConnect(IAsyncResult res_)
        {
            Connection.EndConnect(res_);
        }

        /// <summary>
        /// Close and Dispose are separate calls: Dispose forwards to the adapter's Dispose, not to
        /// its Close.
        /// </summary>
        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        /// <summary>
        /// The adapter defines the valid range of index_ and what an out-of-range index does.
        /// </summary>
        public IIxraVoAddress GetAddress(int index_)
        {
            return Connection.GetAddress(index_);
        }

        public void SetAddress(int index_, IIxraVoAddress address_)
        {
            Connection.SetAddress(index_, address_);
        }

        /// <summary>
        /// Read-only, unlike PrimaryAddress and BackupAddress, which can be set through to the
        /// adapter.
        /// </summary>
        public IIxraVoAddress Address => Connection.Address;

        public IIxraVoAddress PrimaryAddress
        {
            get
            {
                return Connection.PrimaryAddress;
            }
            
            set { Connection.PrimaryAddress = value; }
        }

        public IIxraVoAddress BackupAddress
        {
            get
            {
                return Connection.BackupAddress;
            }
            
            set { Connection.BackupAddress = value; }
        }

        public DateTime ConnectTime => Connection.ConnectTime;

        public IxraVoConnectionStateEnum State => Connection.State;

        public string InfoMessage => Connection.InfoMessage;

        /// <summary>
        /// The retry settings below are only stored and read on the adapter; their units and limits
        /// are defined there.
        /// </summary>
        public bool RetryFlag
        {
            get
            {
                return Connection.RetryFlag;
            }
            
            set { Connection.RetryFlag = value; }
        }

        public long RetryTime
        {
            get
            {
                return Connection.RetryTime;
            }
            
            set { Connection.RetryTime = value; }
        }

        public long MaxRetryTime
        {
            get
            {
                return Connection.MaxRetryTime;
            }
            
            set { Connection.MaxRetryTime = value; }
        }

        public int MaxRetries
        {
            get
            {
                return Connection.MaxRetries;
            }
            
            set { Connection.MaxRetries = value; }
        }

        public int MaxDisconnects
        {
            get
            {
                return Connection.MaxDisconnects;
            }
            
            set { Connection.MaxDisconnects = value; }
        }

        /// <summary>
        /// Both flags come from the adapter; this class does not define how they differ.
        /// </summary>
        public bool IsConnected => Connection.IsConnected;

        public bool IsEstablished => Connection.IsEstablished;

        public IxraVoFailBackEnum FailBack
        {
            get
            {
                return Connection.FailBack;
            }
            
            set { Connection.FailBack = value; }
        }

        public IIxraVoAuthenticationContext AuthenticationContext
        {
            get
            {
                return Connection.AuthenticationContext;
            }
            
            set { Connection.AuthenticationContext = value; }
        }

        public IIxraVoLoop NetLoop => Connection.NetLoop;

        public IIxraVoProxy Proxy
        {
            get
            {
                return Connection.Proxy;
            }
            
            set { Connection.Proxy = value; }
        }

        /// <summary>
        /// TransientReconnect and TransientReconnectSpan pair with the three OnTransient events
        /// above, all held by the adapter.
        /// </summary>
        public bool TransientReconnect
        {
            get
            {
                return Connection.TransientReconnect;
            }
            
            set { Connection.TransientReconnect = value; }
        }

        public TimeSpan TransientReconnectSpan
        {
            get
            {
                return Connection.TransientReconnectSpan;
            }
            
            set { Connection.TransientReconnectSpan = value; }
        }

        public bool KeepAlive
        {
            get
            {
                return Connection.KeepAlive;
            }
            
            set { Connection.KeepAlive = value; }
        }
    }
}
