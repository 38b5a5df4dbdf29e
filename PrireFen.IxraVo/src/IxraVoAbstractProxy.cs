/*
 * Base class for proxy layers in a chain of connection layers. It holds an address list, steps
 * through its end points with an iterator and hands each chosen end point to an end-point setup
 * layer, while connect, disconnect and close are passed down to the next connector. The four
 * attributed setters supply the stream, next connector, next end-point list and end-point setup
 * layers. ResetEndPointList, MoveToNextEndPoint, Disconnect and Close call those layers without a
 * null check, so the layers must be set first. The flags m_closed and m_disconnected, guarded by
 * lock(this), make Close and Disconnect run at most once until a connect or reconfigure clears
 * them again. Subclasses supply the stream, the clone and the actual connect calls.
 */
using System;

using PrireFen.Tools.Xml;

namespace PrireFen.IxraVo
{
    /// <summary>Abstract proxy</summary>
    [XmlConfigurator(typeof(IxraVoAddressListConfigurator))]
    public abstract class IxraVoAbstractProxy : IxraVoAbstractLayer,
        IIxraVoAddressList, IDisposable, IIxraVoConnector,
        IIxraVoEndPointList, IIxraVoEndPointSetup,
        IIxraVoIOStreamProvider, IIxraVoProxy
    {
        #region Class IxraVoAbstractProxy

        /// <summary>
        /// Async operation object for subclasses' connect calls; it carries an end point alongside
        /// the callback and state kept by the base operation.
        /// </summary>
        protected class ConnectOperation : IxraVoAsyncOperation
        {
            public IIxraVoEndPoint m_endPoint;

            public ConnectOperation(AsyncCallback cb_, Object state_) :
                   base(cb_, state_)
            {
            }
        }

        /// <summary>
        /// Within this class it is only read, to name the proxy in the "is closed" error messages.
        /// </summary>
        protected string m_type;
        protected bool m_lastConnectSuccess = false;
        /// <summary>
        /// Set by the first Close and cleared only by ConfigureLayer; while set, both connect entry
        /// points throw.
        /// </summary>
        protected bool m_closed = false;
        /// <summary>
        /// Set by the first Disconnect so that repeated calls do nothing; each connect entry point
        /// and ConfigureLayer clear it again.
        /// </summary>
        protected bool m_disconnected = false;

        /// <summary>IxraVoEndPointList</summary>
        protected IIxraVoEndPointList m_nextEndPointList;
        /// <summary>IxraVoEndPointSetup</summary>
        protected IIxraVoEndPointSetup m_endPointSetup;
        /// <summary>IxraVoConnector</summary>
        protected IIxraVoConnector m_nextConnector;

        /// <summary>Destination end point.</summary>
        protected IxraVoTCPEndPoint m_endPoint;

        /// <summary>End point of proxy</summary>
        protected IIxraVoEndPoint m_proxyEndPoint;

        /// <summary>
        /// Cleared by every Disconnect through DisconnectExit.
        /// </summary>
        protected IxraVoBuffer m_initialReadBuffer;

        /// <summary>
        /// Bound to the current m_addrList, so it is fetched again wherever that list is created,
        /// replaced or reassigned.
        /// </summary>
        protected IxraVoAddressList.EndPointEntryIterator m_endPointItr;

        protected IxraVoAbstractStream m_stream;
        protected IxraVoAddressList m_addrList;

        protected abstract override IxraVoAbstractLayer CloneAbstractLayer()
        ;

        protected abstract IxraVoAbstractStream Stream
        { get; }

        #endregion

        /// <summary>
        ///    Default constructor
        /// </summary>
        public IxraVoAbstractProxy() :
               this(null, null)
        {
        }

        public IxraVoAbstractProxy(IIxraVoAddress primary_) :
               this(primary_, null)
        {
        }

        /// <summary>
        ///    A default proxy doesn't have any problem with connect(), and this attribute
        /// doesn't make sense in it.
        /// </summary>
        public bool LastConnectSuccess
        {
            get
            {
                bool ret_;

                // Uses the same lock(this) as Close, Disconnect and the connect entry points, so
                // the flag is read consistently with them.
                lock (this)
                {
                    ret_ = m_lastConnectSuccess;
                }

                return ret_;
            }

            set
            {
                lock(this)
                {
                    m_lastConnectSuccess = value;
                }
            }
        }

        /// <summary>
        ///    Constructor
        /// </summary>
        public IxraVoAbstractProxy(IIxraVoAddress primary_, IIxraVoAddress secondary_)
        {
            // The list must exist before the Primary and Secondary setters below write into it,
            // and the iterator is fetched only after both addresses are in place.
            m_addrList = new IxraVoAddressList();
            Primary   = primary_;
            Secondary = secondary_;
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        /// <summary>
        ///    Constructor
        /// </summary>
        public IxraVoAbstractProxy(IxraVoAddressList addrList_)
        {
            // The caller's list is kept by reference, so later SetAddress or Clear calls on this
            // proxy change that same list.
            m_addrList = addrList_;
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        /// <summary>
        ///    Copy constructor
        /// </summary>
        public IxraVoAbstractProxy(IxraVoAbstractProxy src_)
        {
            // The list is cloned, so source and copy keep separate addresses and iterators; the
            // flags and linked layers keep their field defaults.
            m_addrList = (IxraVoAddressList) src_.m_addrList.Clone();
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        ////////////////////////////////////////////

        protected override void AssignLayer(IIxraVoLayer src_)
        {
            IxraVoAbstractProxy src;

            src = (IxraVoAbstractProxy) src_;

            // Copies the source addresses into this proxy's own list rather than sharing the
            // source's list.
            m_addrList.Assign(src.m_addrList);

            m_endPointItr = m_addrList.GetEndPointEntryIterator();

            m_lastConnectSuccess  = src.m_lastConnectSuccess;

            m_proxyEndPoint = src.m_proxyEndPoint;
            // The destination end point is cloned, and a null one stays null, while the proxy end
            // point is shared by reference.
            m_endPoint = src.m_endPoint == null ? null : (IxraVoTCPEndPoint) src.m_endPoint.Clone();
        }

        protected override void ConfigureLayer(IxraVoLayerConfig config_)
        {
            lock(this)
            {
                // Clearing both flags lets a proxy that was closed connect again after it is
                // reconfigured.
                m_closed = false;
                m_disconnected = false;

                m_lastConnectSuccess  = false;
            }
        }

        /// <summary>
        /// The layer-dependency setters are write-only; each stores the linked layer that later
        /// calls use.
        /// </summary>
        [IxraVoLayerDependency(typeof(IxraVoAbstractStream))]
        public IxraVoAbstractStream StreamLayer
        {
            set
            {
                m_stream = value;
            }
        }

        [IxraVoLayerDependency(typeof(IIxraVoConnector))]
        public IIxraVoConnector NextConnector
        {
            set
            {
                m_nextConnector = value;
            }
        }

        [IxraVoLayerDependency(typeof(IIxraVoEndPointList))]
        public IIxraVoEndPointList NextEndPointList
        {
            set
            {
                m_nextEndPointList = value;
            }
        }

        [IxraVoLayerDependency(typeof(IIxraVoEndPointSetup))]
        public IIxraVoEndPointSetup EndPointSetup
        {
            set
            {
                m_endPointSetup = value;
            }
        }

        ////////////////////////////////////////////

        IxraVoAbstractStream IIxraVoIOStreamProvider.Stream
        {
            get
            {
                return Stream;
            }
        }

        ////////////////////////////////////////////

#region IIxraVoAddressList implementation
        public IIxraVoAddress Primary
        {
            get
            {
                return m_addrList.GetAddress(IxraVoAddressList.PrimaryAddressIndex);
            }

            set
            {
                m_addrList.SetAddress(IxraVoAddressList.PrimaryAddressIndex, value);
            }
        }

        public IIxraVoAddress Secondary
        {
            get
            {
                return m_addrList.GetAddress(IxraVoAddressList.SecondaryAddressIndex);
            }

            set
            {
                m_addrList.SetAddress(IxraVoAddressList.SecondaryAddressIndex, value);
            }
        }

        public void SetAddress(int index_, IIxraVoAddress address_)
        {
            m_addrList.SetAddress(index_, address_);
        }

        public IIxraVoAddress GetAddress(int index_)
        {
            return m_addrList.GetAddress(index_);
        }

        public void Clear()
        {
            m_addrList.Clear();
        }
#endregion

        ////////////////////////////////////////////

        // IIxraVoEndPointList Implementation
        void IIxraVoEndPointList.ResetEndPointList()
        {
            ResetEndPointList();
        }

        protected void ResetEndPointList()
        {
            // Resetting this iterator and then the next list restarts the whole chain of end-point
            // lists from its first entries.
            m_endPointItr.Reset();

            m_nextEndPointList.ResetEndPointList();
        }

        /// <summary>
        /// The next list is asked first, so it moves on while this proxy keeps its current end
        /// point. Only when the next list reports no further end point does this proxy take its own
        /// next one. For example, a next list that can still move once returns true without
        /// changing this proxy's end point, and the following call takes this proxy's next end
        /// point.
        /// </summary>
        bool IIxraVoEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum status_)
        {
            IIxraVoEndPoint ep_;
            bool             ret_;

            // A caller that cannot cycle stops once the last connect has succeeded, so no further
            // end point is tried. One that can cycle goes on to the next end point even after a
            // success.
            if (LastConnectSuccess && status_ == IxraVoCyclingStatusEnum.CALLER_CANNOT_CYCLE)
            {
                ret_ = false;
            }
            // NEXT endpointList has endPoint
            else if (m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE))
            {
                ret_ = true;
            }
            else
            {

                // NULL is returned once the last EndPoint of every entry has been passed
                if ((ep_ = m_endPointItr.GetNextEndPoint()) != null)
                {
                    // Handing the end point to the setup layer is how the chosen address reaches
                    // the layer that connects to it.
                    m_endPointSetup.EndPoint = ep_;

                    ret_ = true;
                }
                else
                {
                    ret_ = false;
                }
            }

            return ret_;
        }

        // IIxraVoConnector implementation
        void IIxraVoConnector.Close()
        {
            Close();
        }

        /// <summary>
        /// lock(this) can be taken again by the same thread, so the nested Disconnect call does not
        /// block. Once m_closed is set, later calls skip the whole block.
        /// </summary>
        protected virtual void Close()
        {
            lock(this)
            {
                if (! m_closed)
                {
                    m_closed = true;

                    // Disconnect runs before the next connector is closed, so this layer's state
                    // is cleared first.
                    Disconnect();

                    m_nextConnector.Close();
                }
            }
        }

        //
        //    DisconnectExit
        private void DisconnectExit()
        {
            // Called only from Disconnect while it holds the lock, so these fields change under
            // lock(this).
            m_lastConnectSuccess = false;
            m_initialReadBuffer.Clear();

            // any EndPointList sits further down below need to be disconnected
            ResetEndPointList();
        }

        public virtual void Disconnect()
        {
            lock(this)
            {
                if (! m_disconnected)
                {
                    m_disconnected = true;

                    // The next connector is disconnected before this layer clears its own success
                    // flag, buffer and end-point position.
                    m_nextConnector.Disconnect();

                    DisconnectExit();


                }
            }
        }

        IAsyncResult IIxraVoConnector.BeginConnect(
            AsyncCallback cb_, Object state_)
        {
            lock(this)
            {
                // A closed proxy rejects the connect here, before the subclass's BeginConnect
                // runs.
                if (m_closed)
                {
                    throw new IxraVoInvalidOperationException(m_id, "Cannot connect. " + m_type + " is closed.");
                }

                // Clearing the flag means the next Disconnect will act again after this connect.
                m_disconnected = false;
            }

            // The subclass's BeginConnect is called after the lock is released.
            return BeginConnect(cb_, state_);
        }

        IIxraVoEndPoint IIxraVoConnector.EndConnect(IAsyncResult res_)
        {
            return EndConnect(res_);
        }

        IIxraVoEndPoint IIxraVoConnector.SyncConnect(int timeoutMilliseconds_)
        {
            // Same closed check and flag reset as BeginConnect, after which the subclass's
            // SyncConnect runs outside the lock.
            lock(this)
            {
                if (m_closed)
                {
                    throw new IxraVoInvalidOperationException(m_id, "Cannot connect. " + m_type + " is closed.");
                }

                m_disconnected = false;
            }

            return SyncConnect(timeoutMilliseconds_);
        }

        protected abstract IAsyncResult BeginConnect(
                AsyncCallback cb_, Object state_);

        protected abstract IIxraVoEndPoint EndConnect(IAsyncResult res_);

        protected abstract IIxraVoEndPoint SyncConnect(int timeoutMilliseconds_);

        public IIxraVoEndPoint EndPoint
        {
            set
            {
                // Any end point that is not a IxraVoTCPEndPoint throws InvalidCastException here.
                m_endPoint = (IxraVoTCPEndPoint) value;
            }

            get
            {
                return m_endPoint;
            }
        }

        public IIxraVoEndPoint ProxyEndPoint
        {
            // Within this class only AssignLayer writes m_proxyEndPoint.
            get
            {
                return m_proxyEndPoint;
            }
        }

        /// <summary>
        ///    IDisposable Dispose()
        /// </summary>
        public void Dispose() 
        {
            // Disposing is the same as calling Close, so a second Dispose or a Dispose after Close
            // does nothing more.
            Close();
        }
    }
}
