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
        /// Every member forwards to this connection and reads it afresh on each call. A subclass
        /// must therefore return a non-null connection before any member is used, event
        /// subscription included.
        /// </summary>
        protected abstract IxraVoAbstractLayersConnectionAdapter Connection { get; }

        /// <summary>
        /// No handlers are stored here. They are added to and removed from whichever connection the
        /// getter returns at that moment, so a remove after the connection object changed does not
        /// reach the original one.
        /// </summary>
        public event IxraVoDisconnectDelegate OnDisconnect
        {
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
        /// Empty hook for subclass initialisation.
        /// </summary>
        protected void InitAbstractClient()
        {
            // Nothing to do...
        }

        /// <summary>
        /// The AsyncConnect overloads return no handle. The BeginConnect overloads return one,
        /// which is what EndConnect takes.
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
        /// The BeginConnect overloads differ only in which of address, security context and retry
        /// flag they pass on. What an omitted argument means is decided by the connection.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(cb_, state_);
            return ret;
        }
        
        public IAsyncResult BeginConnect(IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(security_, cb_, state_);
            return ret;
        }
        
        public IAsyncResult BeginConnect(bool doRetry_, AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(doRetry_, cb_, state_);
            return ret;
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(address_, cb_, state_);
            return ret;
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, IIxraVoAuthenticationContext security_, AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(address_, security_, cb_, state_);
            return ret;
        }

        public IAsyncResult BeginConnect(IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_)
        {
            var ret = Connection.BeginConnect(address_, doRetry_, cb_, state_);
            return ret;
        }

        public void EndConnect(IAsyncResult res_)
        {
            Connection.EndConnect(res_);
        }

        /// <summary>
        /// Close and Dispose are forwarded separately, since this wrapper holds no state of its own
        /// to release.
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
        /// The meaning and range of the index belong to the connection; nothing is checked here.
        /// </summary>
        public IIxraVoAddress GetAddress(int index_)
        {
            var ret = Connection.GetAddress(index_);
            return ret;
        }

        public void SetAddress(int index_, IIxraVoAddress address_)
        {
            Connection.SetAddress(index_, address_);
        }

        public IIxraVoAddress Address => Connection.Address;

        public IIxraVoAddress PrimaryAddress
        {
            get
            {
                var ret = Connection.PrimaryAddress;
                return ret;
            }
            
            set { Connection.PrimaryAddress = value; }
        }

        public IIxraVoAddress BackupAddress
        {
            get
            {
                var ret = Connection.BackupAddress;
                return ret;
            }
            
            set { Connection.BackupAddress = value; }
        }

        public DateTime ConnectTime => Connection.ConnectTime;

        public IxraVoConnectionStateEnum State => Connection.State;

        public string InfoMessage => Connection.InfoMessage;

        /// <summary>
        /// Retry, disconnect and transient reconnect settings are plain pass-throughs. Units and
        /// limits are whatever the connection applies.
        /// </summary>
        public bool RetryFlag
        {
            get
            {
                var ret = Connection.RetryFlag;
                return ret;
            }
            
            set { Connection.RetryFlag = value; }
        }

        public long RetryTime
        {
            get
            {
                var ret = Connection.RetryTime;
                return ret;
            }
            
            set { Connection.RetryTime = value; }
        }

        public long MaxRetryTime
        {
            get
            {
                var ret = Connection.MaxRetryTime;
                return ret;
            }
            
            set { Connection.MaxRetryTime = value; }
        }

        public int MaxRetries
        {
            get
            {
                var ret = Connection.MaxRetries;
                return ret;
            }
            
            set { Connection.MaxRetries = value; }
        }

        public int MaxDisconnects
        {
            get
            {
                var ret = Connection.MaxDisconnects;
                return ret;
            }
            
            set { Connection.MaxDisconnects = value; }
        }

        /// <summary>
        /// Read live from the connection on every call, so two reads may disagree.
        /// </summary>
        public bool IsConnected => Connection.IsConnected;

        public bool IsEstablished => Connection.IsEstablished;

        public IxraVoFailBackEnum FailBack
        {
            get
            {
                var ret = Connection.FailBack;
                return ret;
            }
            
            set { Connection.FailBack = value; }
        }

        public IIxraVoAuthenticationContext AuthenticationContext
        {
            get
            {
                var ret = Connection.AuthenticationContext;
                return ret;
            }
            
            set { Connection.AuthenticationContext = value; }
        }

        /// <summary>
        /// Read-only here; which loop is used is up to the connection.
        /// </summary>
        public IIxraVoLoop NetLoop => Connection.NetLoop;

        public IIxraVoProxy Proxy
        {
            get
            {
                var ret = Connection.Proxy;
                return ret;
            }
            
            set { Connection.Proxy = value; }
        }

        public bool TransientReconnect
        {
            get
            {
                var ret = Connection.TransientReconnect;
                return ret;
            }
            
            set { Connection.TransientReconnect = value; }
        }

        public TimeSpan TransientReconnectSpan
        {
            get
            {
                var ret = Connection.TransientReconnectSpan;
                return ret;
            }
            
            set { Connection.TransientReconnectSpan = value; }
        }

        public bool KeepAlive
        {
            get
            {
                var ret = Connection.KeepAlive;
                return ret;
            }
            
            set { Connection.KeepAlive = value; }
        }
    }
}
