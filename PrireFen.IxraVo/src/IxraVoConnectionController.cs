/*
 * Connects to the next layer down, tracks the connection state and reconnects on its own after a
 * reported disconnect. A connect starts through SyncConnect or BeginConnect. The async path
 * finishes in DoneConnect, and OnConnectionStateChanged decides whether a DISCONNECTED leads to a
 * retry. Retries wait on a pool timer whose delay goes 0, 1000 ms, then doubles up to a maximum,
 * and each retry moves to the next endpoint. Shared fields are guarded by lock(this). Each state
 * change is enqueued under the lock and later dequeued by NotifyConnectState outside it, so
 * OnState listeners see changes in the order they were recorded.
 */
using System;
using PrireFen.IxraVo;
using System.Collections;
using System.Threading;

namespace PrireFen.IxraVo
{
    /*****************************************************************************
                               IxraVoConnectionController

                         The code that handles connection to the other side
    *****************************************************************************/
    public class IxraVoConnectionController : IxraVoAbstractLayer, IIxraVoRetryController, IIxraVoConnector, IIxraVoConnectionStatus
    {
        // Internal state
        protected TimeSpan m_currentTimeout;
        /// <summary>
        /// Upper bound for the retry delay; SetTimer clamps each new delay to it.
        /// </summary>
        protected TimeSpan  m_maxTimeout;
        /// <summary>
        /// Retries made since the last Reset; raised on each DISCONNECTED that leads to a retry,
        /// and cleared by Reset or by turning retry off.
        /// </summary>
        protected int m_numRetries;
        /// <summary>
        /// INFINITE_RETRIES means no limit; otherwise a retry is allowed only while m_numRetries is
        /// below this value.
        /// </summary>
        protected int m_maxRetries;
        /// <summary>
        /// Controls both whether a DISCONNECTED leads to a retry and whether this layer is
        /// subscribed to the transport error source's OnPipeBroken.
        /// </summary>
        protected IxraVoRetryEnum m_retryEnabled;
        /// <summary>
        /// State of the attempt this layer is driving, retries included. It is kept apart from
        /// m_connectState, which is what gets reported. RetryBeginConnect reads ESTABLISHING here
        /// to avoid starting a second lower connect.
        /// </summary>
        protected IxraVoConnectionLayerStateEnum m_internalState;

        /// <summary>
        /// Handle returned by CallbackAfterDelay; Reset uses it to cancel a pending retry.
        /// </summary>
        protected object m_timerHandle;

        // External objects
        protected IxraVoTimerDelegate m_onRetryTimer;
        /// <summary>
        /// Code below calls this without a null check, so it must be set before any connect, retry
        /// or Disconnect.
        /// </summary>
        protected IIxraVoEndPointList m_nextEndPointList;
        /// <summary>
        /// Optional. When null, a connect counts as established at once and there is no endpoint to
        /// return.
        /// </summary>
        protected IIxraVoConnector m_nextConnector;
        /// <summary>
        /// Initialize is called after a successful connect, and Cleanup is called on Disconnect.
        /// </summary>
        protected IIxraVoControllableLayer m_controllable;
        /// <summary>
        /// Its OnPipeBroken events are routed into OnConnectionStateChanged while retry is enabled.
        /// </summary>
        protected IIxraVoTransportErrorStatus m_transportErrorStatusSource;
        /// <summary>
        /// Passed in every state event; set by ConfigureLayer.
        /// </summary>
        protected IIxraVoLayer m_headOfChain;

        // Last connect state returned
        protected Queue m_connectStateQueue;

        // Tracking state
        protected bool m_disposed;
        /// <summary>
        /// Set by Disconnect and cleared by BeginConnect, SyncConnect and ConfigureLayer. While it
        /// is set, retry timers and state events are dropped.
        /// </summary>
        protected bool m_disconnected;

        // Performs basic assignment
        protected override void AssignLayer(IIxraVoLayer src_)
        {
            // The cast throws if src_ is not an IxraVoConnectionController.
            IxraVoConnectionController other = (IxraVoConnectionController) src_;
            m_onRetryTimer = other.m_onRetryTimer;
            m_connectState = other.m_connectState;
            m_internalState = other.m_internalState;
            m_retryState = other.m_retryState;
            m_currentTimeout = other.m_currentTimeout;
            m_maxTimeout = other.m_maxTimeout;
            m_numRetries = other.m_numRetries;
            m_maxRetries = other.m_maxRetries;
            m_retryEnabled = other.m_retryEnabled;
            // The copy gets its own queue of pending states, so a dequeue in one instance does not
            // consume an entry meant for the other.
            m_connectStateQueue = (Queue) other.m_connectStateQueue.Clone();
            m_disposed = other.m_disposed;
            m_disconnected = other.m_disconnected;
        }

        // Copy constructor
        public IxraVoConnectionController(IxraVoConnectionController src_)
        {
            // Starts from the same defaults as the parameterless constructor and binds the
            // callbacks through Init.
            m_maxTimeout = TimeSpan.FromMilliseconds(IxraVoConnectionConstants.DEFAULT_MAX_RETRY_TIME);
            m_maxRetries = IxraVoConnectionConstants.INFINITE_RETRIES;
            m_retryEnabled = IxraVoRetryEnum.ENABLED;
            m_connectStateQueue = new Queue();
            m_disposed = false;
            m_disconnected = false;
            Init();
        }

    
        /// <summary>
        /// Standard Constructor
        /// </summary>
        public IxraVoConnectionController()
        {
            // Defaults: retry on, unlimited retries, and the constant maximum delay between
            // retries.
            m_maxTimeout = TimeSpan.FromMilliseconds(IxraVoConnectionConstants.DEFAULT_MAX_RETRY_TIME);
            m_maxRetries = IxraVoConnectionConstants.INFINITE_RETRIES;
            m_retryEnabled = IxraVoRetryEnum.ENABLED;
            m_connectStateQueue = new Queue();
            m_disposed = false;
            m_disconnected = false;
            Init();
        }

        /// <summary>
        /// Creates the callback delegates once and keeps them in fields, so the same delegate is
        /// passed to lower connectors and added to or removed from OnPipeBroken. Resetting
        /// m_currentTimeout to MinValue marks that no retry has been scheduled yet, which SetTimer
        /// treats as the first retry.
        /// </summary>
        protected void Init()
        {
            m_doneConnect = new AsyncCallback(DoneConnect);
            m_onConnectionStateChanged = new IxraVoConnectionLayerStateDelegate(OnConnectionStateChanged);
            m_onRetryTimer = new IxraVoTimerDelegate(OnRetryTimer);
            m_connectState = IxraVoConnectionLayerStateEnum.INVALID;
            m_internalState = IxraVoConnectionLayerStateEnum.INVALID;
            m_retryState = IxraVoRetryControllerStateEnum.INVALID;
            m_currentTimeout = TimeSpan.MinValue;
        }

        /// <summary>
        /// Used for layer cloning; the new instance comes from the copy constructor.
        /// </summary>
        protected override IxraVoAbstractLayer CloneAbstractLayer()
        {
            return new IxraVoConnectionController(this);
        }


        /// <summary>
        ///  EndPoint list
        /// </summary>
        [IxraVoLayerDependency]
        public IIxraVoEndPointList NextEndPointList
        {
            // Marked as a required dependency, unlike the optional ones below.
            set { m_nextEndPointList = value; }
        }


        /// <summary>
        /// Next connector
        /// </summary>
        [IxraVoOptionalLayerDependency]
        public IIxraVoConnector NextConnector
        {
            // Marked optional; every use below checks for null first.
            set { m_nextConnector = value; }
        }


        /// <summary>
        /// Get transport error status from TransportErrorStatusSource
        /// </summary>
        [IxraVoOptionalLayerDependency(typeof(IIxraVoTransportErrorStatus))]
        public IIxraVoTransportErrorStatus TransportErrorStatusSource
        {
            set
            {
                // Detaches the handler from the old source before replacing it. Otherwise a source
                // that is no longer used could still trigger retries. The new source is subscribed
                // only while retry is enabled, as Retrying subscribes it when retry is turned on.
                if (m_transportErrorStatusSource != null)
                {
                    m_transportErrorStatusSource.OnPipeBroken -= m_onConnectionStateChanged;
                }

                m_transportErrorStatusSource = value;

                if (m_transportErrorStatusSource != null && m_retryEnabled == IxraVoRetryEnum.ENABLED)
                {
                    m_transportErrorStatusSource.OnPipeBroken += m_onConnectionStateChanged;
                }
            }
        }


        /// <summary>
        /// Gets the ControllableLayer if it wants us to initialize it
        /// </summary>
        [IxraVoOptionalLayerDependency(typeof(IIxraVoControllableLayer))]
        public IIxraVoControllableLayer ControllableLayer
        {
            // Optional; a null value means no Initialize or Cleanup calls are made.
            set { m_controllable = value; }
        }

        /// <summary>
        /// Starts a lower connect for a retry. The null state tells DoneConnect that no user
        /// operation is waiting. The check and the state change happen under one lock, so two timer
        /// firings cannot start two overlapping connects.
        /// </summary>
        protected void RetryBeginConnect()
        {
            lock (this)
            {
                if (m_internalState == IxraVoConnectionLayerStateEnum.ESTABLISHING)
                {
                    // Nothing to do - continue connecting
                    return;
                }
                m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHING;
                m_nextConnector.BeginConnect(m_doneConnect, null);
            }
        }

        /// <summary>
        /// Runs on the pool thread after the retry delay. It returns early when the layer was
        /// closed or disconnected while the timer was pending.
        /// </summary>
        protected void OnRetryTimer(object timer_, IxraVoTimerEventArgs args_)
        {
            lock (this)
            {
                if (m_disposed)
                {
                    return;
                }
                if (m_disconnected)
                {
                    return;
                }
            }

            // When the list cannot advance, it is reset and advanced once more, so successive
            // retries walk through the endpoints and then wrap back to the start.
            if (!m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE))
            {
                m_nextEndPointList.ResetEndPointList();
                m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE);
            }

            // Update retry state before the attempt starts, so a fast reconnect cannot reset it
            // first.
            NotifyRetryState();

            // The attempt finishes in DoneConnect, which reports ESTABLISHED or DISCONNECTED; a
            // DISCONNECTED there can schedule the next retry.
            if (m_nextConnector != null)
            {
                RetryBeginConnect();
            }

            // With no lower connector there is nothing to wait for, so this layer counts itself
            // established right after the retry, as in BeginConnect: OnConnectionStateChanged sets
            // State, resets the retry info and notifies listeners.
            if (m_nextConnector == null)
            {
                //* Connect
                m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHED;
                OnConnectionStateChanged(this, new IxraVoConnectionLayerEventArgs(
                    m_internalState, m_id, m_headOfChain));
            }
        }

        /// <summary>
        /// Computes the next retry delay and schedules OnRetryTimer; it is only called while the
        /// lock is held. With a maximum of 5000 ms, successive delays are 0, 1000, 2000, 4000,
        /// 5000, 5000. Reset or turning retry off starts the sequence again at 0.
        /// </summary>
        protected void SetTimer()
        {
            // Timeout
            if (m_currentTimeout == TimeSpan.MinValue)
            {
                // First time
                m_currentTimeout = TimeSpan.Zero;
            }
            else if (m_currentTimeout == TimeSpan.Zero)
            {
                // 2nd time
                m_currentTimeout = TimeSpan.FromMilliseconds(1000);
            }
            else
            {
                // Double timeout
                m_currentTimeout = TimeSpan.FromMilliseconds(m_currentTimeout.TotalMilliseconds *
                    2.0);
            }

            // Check for max time out
            if (m_currentTimeout > m_maxTimeout)
            {
                m_currentTimeout = m_maxTimeout;
            }
			
            // The delay is truncated to whole milliseconds. The handle is kept so Reset can cancel
            // this callback.
            m_timerHandle = IxraVoLoopPoolImpl.Instance().CallbackAfterDelay((long)m_currentTimeout.TotalMilliseconds,
                m_onRetryTimer, "IxraVoConnectionController.RetryTimer");
        }

        /// <summary>
        /// Handles state events from DoneConnect, BeginConnect, OnRetryTimer and the transport
        /// error source. ESTABLISHED records the state and clears all retry data. DISCONNECTED
        /// applies the retry rules, records the state and may start the retry timer. Events that
        /// arrive after Close or Disconnect are dropped.
        /// </summary>
        protected void OnConnectionStateChanged(object sender_, IxraVoConnectionLayerEventArgs args_)
        {
            bool retry = false;
            lock (this)
            {
                if (m_disposed)
                {
                    return;
                }
                if (m_disconnected)
                {
                    return;
                }

                // The reported state is enqueued here and dequeued by the NotifyConnectState call
                // after the lock is released.
                if (args_.State == IxraVoConnectionLayerStateEnum.ESTABLISHED)
                {
                    m_connectState = IxraVoConnectionLayerStateEnum.ESTABLISHED;
                    m_connectStateQueue.Enqueue(m_connectState);

                    //* Connect - reset all the retry info
                    Reset();
                }
                else if (args_.State == IxraVoConnectionLayerStateEnum.DISCONNECTED)
                {
                    //* Disconnect
                    // Decide on retry
                    if (m_retryEnabled == IxraVoRetryEnum.ENABLED)
                    {
                        // For example, with MaxRetries 2 the first two disconnects retry, which
                        // brings the count to 1 and then 2. The third finds 2 < 2 false and resets
                        // instead. Because that clears the count, a later disconnect would retry
                        // again.
                        if (m_maxRetries == IxraVoConnectionConstants.INFINITE_RETRIES ||
                            m_numRetries < m_maxRetries)
                        {
                            // Increment retry count
                            m_numRetries++;

                            // Will retry
                            m_retryState = IxraVoRetryControllerStateEnum.RETRYING;

                            // The retry timer is started once DISCONNECTED is reported
                            retry = true;
                        }
                        else
                        {
                            // Limit reached: cancels any pending timer and clears the count, retry
                            // state and delay, so the layer stays disconnected.
                            Reset();
                        }
                    }
                    else
                    {
                        Reset();
                    }

                    // DISCONNECTED is reported whether or not a retry follows.
                    m_connectState = IxraVoConnectionLayerStateEnum.DISCONNECTED;
                    m_connectStateQueue.Enqueue(m_connectState);
                }
            }
            // Listeners are called outside the lock.
            NotifyConnectState();

            // Start retry timer, which will retry reconnection. Started only now, so the
            // reconnect cannot report ESTABLISHED before this DISCONNECTED.
            if (retry)
            {
                // The lock is taken again, and m_disconnected is checked once more, because
                // Disconnect may have run after the first lock was released.
                lock (this)
                {
                    if (!m_disconnected)
                    {
                        SetTimer();
                    }
                }
            }
        }


        /// <summary>
        /// Callback notification system
        /// </summary>
        public event IxraVoConnectionLayerStateDelegate OnState;

        /// <summary>
        /// Current connection status
        /// </summary>
        protected IxraVoConnectionLayerStateEnum m_connectState;
        /// <summary>
        /// Read under the lock so callers on other threads get the last value written by the
        /// connect paths.
        /// </summary>
        public IxraVoConnectionLayerStateEnum State
        {
            get
            {
                IxraVoConnectionLayerStateEnum retVal;
                lock (this)
                {
                    retVal = m_connectState;
                }
                return retVal;
            }
        }

        #region IDispatcher Members

        /// <summary>
        /// Created in Init; passed as the completion for OnPipeBroken subscriptions.
        /// </summary>
        protected IxraVoConnectionLayerStateDelegate m_onConnectionStateChanged;

        /// <summary>
        /// Each call removes exactly one state, matching the single enqueue each caller makes just
        /// before it. So listeners receive states in recording order even when the calls race. The
        /// sender given to listeners is m_callAs, not this.
        /// </summary>
        protected void NotifyConnectState()
        {
            IxraVoConnectionLayerStateEnum connectState;
            lock (this)
            {
                connectState = (IxraVoConnectionLayerStateEnum)m_connectStateQueue.Dequeue();
            }
            IxraVoConnectionLayerStateDelegate del = OnState;
            if (del != null)
            {
                del(m_callAs, new IxraVoConnectionLayerEventArgs(
                    connectState, m_id, m_headOfChain));
            }
        }

        #endregion

        /// <summary>
        /// Reports the current m_retryState. When called from OnRetryTimer this is normally
        /// RETRYING, set by the DISCONNECTED that scheduled the timer.
        /// </summary>
        protected void NotifyRetryState()
        {
            IxraVoRetryControllerDelegate del = OnRetryState;
            if (del != null)
            {
                del(m_callAs, new IxraVoRetryControllerEventArgs(
                    m_retryState));
            }
        }

        /// <summary>
        /// Clearing both flags lets a layer that was closed or disconnected connect again once it
        /// is configured.
        /// </summary>
        protected override void ConfigureLayer(IxraVoLayerConfig config_)
        {
            lock (this)
            {
                m_disposed = false;
                m_disconnected = false;
            }
            m_headOfChain = config_.HeadOfChain;
        }


        #region IRetryStatus Members

        /// <summary>
        /// Callback for notification of retry states
        /// </summary>
        public event IxraVoRetryControllerDelegate OnRetryState;

        /// <summary>
        /// Current retry status
        /// </summary>
        protected IxraVoRetryControllerStateEnum m_retryState;
        /// <summary>
        /// INVALID when no retry is in progress; RETRYING from a retry-bound DISCONNECTED until the
        /// next connect or Reset.
        /// </summary>
        public IxraVoRetryControllerStateEnum RetryState
        {
            get
            {
                IxraVoRetryControllerStateEnum retVal;
                lock (this)
                {
                    retVal = m_retryState;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Enables or disables Retry
        /// </summary>
        public IxraVoRetryEnum Retrying
        {
            get
            {
                IxraVoRetryEnum retVal;
                lock (this)
                {
                    retVal = m_retryEnabled;
                }
                return retVal;
            }
            // Only an actual change between DISABLED and ENABLED touches the subscription, so
            // setting the same value twice never subscribes twice. Turning retry off also clears
            // the count and the delay sequence.
            set
            {
                lock (this)
                {
                    if (m_retryEnabled == IxraVoRetryEnum.DISABLED && value == IxraVoRetryEnum.ENABLED)
                    {
                        // If turning on retry then register
                        if (m_transportErrorStatusSource != null)
                        {
                            m_transportErrorStatusSource.OnPipeBroken += m_onConnectionStateChanged;
                        }
                    }
                    else if (m_retryEnabled == IxraVoRetryEnum.ENABLED && value == IxraVoRetryEnum.DISABLED)
                    {
                        if (m_transportErrorStatusSource != null)
                        {
                            m_transportErrorStatusSource.OnPipeBroken -= m_onConnectionStateChanged;
                        }
                        m_numRetries = 0;
                        m_currentTimeout = TimeSpan.MinValue;
                    }
                    m_retryEnabled = value;
                }
            }
        }

        /// <summary>
        /// Maximum time between retries
        /// </summary>
        public TimeSpan MaximumTimeOut
        {
            // Read without the lock; a new value takes effect at the next SetTimer.
            get
            {
                return m_maxTimeout;
            }
            set
            {
                m_maxTimeout = value;
            }
        }

        /// <summary>
        /// Current time between each retry
        /// </summary>
        public TimeSpan CurrentTimeOut
        {
            // MinValue before any retry is scheduled, 0 for the first retry, then the growing
            // delay.
            get
            {
                TimeSpan retVal;
                lock (this)
                {
                    retVal = m_currentTimeout;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Current number of retries
        /// </summary>
        public int RetryCount
        {
            get
            {
                int retVal;
                lock (this)
                {
                    retVal = m_numRetries;
                }
                return retVal;
            }
        }

        /// <summary>
        /// The maximum number of times to retry
        /// </summary>
        public int MaxRetries
        {
            // A change only affects later DISCONNECTED events; the count already reached is kept.
            get
            {
                return m_maxRetries;
            }
            set
            {
                m_maxRetries = value;
            }
        }

        /// <summary>
        /// Reset retry system. Stop any pending retry.
        /// </summary>
        public void Reset()
        {
            // Called from several methods that already hold the lock; the lock is re-entrant for
            // the same thread, so the nested lock does not block.
            lock (this)
            {
                if (m_timerHandle != null)
                {
                    IxraVoLoopPoolImpl.Instance().CancelCallback(m_timerHandle);
                }
                m_numRetries = 0;
                m_retryState = IxraVoRetryControllerStateEnum.INVALID;
                m_currentTimeout = TimeSpan.MinValue;
            }
        }


        #endregion

        #region IConnector Members

        /// <summary>
        /// m_disposed is set before Disconnect, so timer callbacks and state events arriving
        /// afterwards return early. After this, BeginConnect and SyncConnect throw until
        /// ConfigureLayer clears the flag.
        /// </summary>
        void IIxraVoConnector.Close()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    Disconnect();
                    if (m_nextConnector != null)
                    {
                        m_nextConnector.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Async result for a user BeginConnect; carries the endpoint from DoneConnect to
        /// EndConnect.
        /// </summary>
        protected class ConnectOperation : IxraVoAsyncOperation
        {
            public IIxraVoEndPoint m_endPoint;
            public ConnectOperation(AsyncCallback cb_, object state_) : base(cb_, state_) { }
        }

        /// <summary>
        /// Reports DISCONNECTED only if the layer was connecting or connected, so disconnecting an
        /// idle layer raises no OnState event.
        /// </summary>
        private void SetDisconnectedState()
        {
            m_internalState = IxraVoConnectionLayerStateEnum.DISCONNECTED;
            if (m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHING ||
                m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHED)
            {
                m_connectState = m_internalState;
                m_connectStateQueue.Enqueue(m_connectState);
                NotifyConnectState();
            }
        }

        /// <summary>
        /// This will disconnect an established connection and stop a connect request in progress
        /// </summary>
        public void Disconnect()
        {
            // Setting m_disconnected first makes OnConnectionStateChanged drop any events that
            // arise while the lower layers are cleaned up and disconnected. Then the endpoint list
            // is reset so the next connect starts from the beginning, the state is reported, and
            // any pending retry is cancelled.
            lock (this)
            {
                // Idempotent and retrant
                if (!m_disconnected)
                {
                    m_disconnected = true;

                    if (m_controllable != null)
                    {
                        m_controllable.Cleanup();
                    }

                    if (m_nextConnector != null)
                    {
                        m_nextConnector.Disconnect();
                    }

                    m_nextEndPointList.ResetEndPointList();

                    SetDisconnectedState();

                    Reset();
                }
            }
        }

        protected AsyncCallback m_doneConnect;

        /// <summary>
        /// Completion for lower connects, covering both user connects (state is a ConnectOperation)
        /// and retries (state is null). On success it reports ESTABLISHED, which clears the retry
        /// data, and then initializes the controllable layer unless a Disconnect came in meanwhile.
        /// On failure it stores the exception and reports DISCONNECTED, which may schedule the next
        /// retry. In both cases the user operation completes only after the state event.
        /// </summary>
        protected void DoneConnect(IAsyncResult res_)
        {
            ConnectOperation opParams = (ConnectOperation) res_.AsyncState;
            try
            {
                if (opParams == null)
                {
                    m_nextConnector.EndConnect(res_);
                }
                else
                {
                    // The endpoint is kept for EndConnect; a retry has no operation to keep it in.
                    opParams.m_endPoint = m_nextConnector.EndConnect(res_);
                }

                lock (this)
                {
                    m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHED;
                }
                OnConnectionStateChanged(this, new IxraVoConnectionLayerEventArgs(
                    m_internalState, m_id, m_headOfChain));

                // m_disconnected is checked under the lock, so Initialize does not run after
                // Disconnect has already called Cleanup.
                if (m_controllable != null)
                {
                    lock (this)
                    {
                        if (!m_disconnected)
                        {
                            m_controllable.Initialize();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception stays on the operation; it is not rethrown here.
                if (opParams != null)
                {
                    opParams.Exception = e;
                }
                lock (this)
                {
                    m_internalState = IxraVoConnectionLayerStateEnum.DISCONNECTED;
                }
                OnConnectionStateChanged(this, new IxraVoConnectionLayerEventArgs(
                    m_internalState, m_id, m_headOfChain));
            }
            if (opParams != null)
            {
                opParams.OperationDoneNotifyUser();
            }
        }

        /// <summary>
        /// The asynchronous form of SyncConnect. The result arrives through DoneConnect, so a
        /// failed attempt is passed on as DISCONNECTED and the retry rules apply to it.
        /// </summary>
        IAsyncResult IIxraVoConnector.BeginConnect(AsyncCallback cb_, object state_)
        {
            // Throws when closed, or when the layer is already connecting or connected. Otherwise
            // it clears m_disconnected and reports ESTABLISHING before the lower connect starts.
            lock (this)
            {
                if (m_disposed)
                {
                    throw new IxraVoInvalidOperationException(m_id, "Cannot connect. IxraVoConnectionController is closed");
                }
                if (m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHING ||
                    m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHED)
                {
                    throw new IxraVoInvalidOperationException(m_id,
                        "Already connected or connecting");
                }
                m_disconnected = false;

                m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHING;
                m_connectState = m_internalState;
                m_connectStateQueue.Enqueue(m_connectState);
            }
            NotifyConnectState();

            ConnectOperation op = new ConnectOperation(cb_, state_);
            // Moves to the endpoint this attempt uses; the return value is not checked here.
            m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE);
            if (m_nextConnector != null)
            {
                try
                {
                    // Passing op as the state lets DoneConnect fill in its endpoint and complete
                    // it.
                    m_nextConnector.BeginConnect(m_doneConnect, op);
                }
                catch (Exception e)
                {
                    // A connect that cannot even start is handled like one that failed later.
                    op.Exception = e;
                    lock (this)
                    {
                        m_internalState = IxraVoConnectionLayerStateEnum.DISCONNECTED;
                    }
                    OnConnectionStateChanged(this, new IxraVoConnectionLayerEventArgs(
                        m_internalState, m_id, m_headOfChain));
                    op.OperationDoneNotifyUser();
                }
            }
            else
            {
                // With no lower connector there is nothing to wait for, as in OnRetryTimer.
                lock (this)
                {
                    m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHED;
                }
                OnConnectionStateChanged(this, new IxraVoConnectionLayerEventArgs(
                    m_internalState, m_id, m_headOfChain));
                // Completes at once; the endpoint stays null because there is no lower layer to
                // supply one.
                op.OperationDoneNotifyUser();
            }
            return op;
        }

        /// <summary>
        /// res_ must be the operation returned by BeginConnect, or the cast throws. The endpoint is
        /// the one DoneConnect stored.
        /// </summary>
        IIxraVoEndPoint IIxraVoConnector.EndConnect(IAsyncResult res_)
        {
            ConnectOperation opParams = (ConnectOperation)res_;
            opParams.EndOperation();
            return opParams.m_endPoint;
        }

        /// <summary>
        /// Blocking connect. It reports ESTABLISHING, then ESTABLISHED or DISCONNECTED, by
        /// enqueueing and notifying directly, not through OnConnectionStateChanged. So the retry
        /// rules and Reset are not applied on this path, and a failure is thrown to the caller
        /// wrapped in IxraVoConnectionException.
        /// </summary>
        IIxraVoEndPoint IIxraVoConnector.SyncConnect(int timeoutMilliseconds_)
        {
            lock (this)
            {
                if (m_disposed)
                {
                    throw new IxraVoInvalidOperationException(m_id, "Cannot connect. IxraVoConnectionController is closed");
                }
                m_disconnected = false;
            }

            IIxraVoEndPoint retVal = null;
            lock (this)
            {
                // Sanity
                if (m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHING ||
                    m_connectState == IxraVoConnectionLayerStateEnum.ESTABLISHED)
                {
                    // Already connecting
                    throw new IxraVoInvalidOperationException(m_id,
                        "Already connected or connecting");
                }

                m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHING;
                m_connectState = m_internalState;
                m_connectStateQueue.Enqueue(m_connectState);
            }
            NotifyConnectState();
            try
            {
                m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE);
                if (m_nextConnector != null)
                {
                    // With no lower connector, the call returns null but the layer is still
                    // reported as ESTABLISHED.
                    retVal = m_nextConnector.SyncConnect(timeoutMilliseconds_);
                }
                lock (this)
                {
                    m_internalState = IxraVoConnectionLayerStateEnum.ESTABLISHED;
                    m_connectState = m_internalState;
                    m_connectStateQueue.Enqueue(m_connectState);
                }
                NotifyConnectState();
                if (m_controllable != null)
                {
                    // Unlike DoneConnect, this path does not check m_disconnected before calling
                    // Initialize.
                    m_controllable.Initialize();
                }
            }
            catch (Exception e)
            {
                lock (this)
                {
                    m_internalState = IxraVoConnectionLayerStateEnum.DISCONNECTED;
                    m_connectState = m_internalState;
                    m_connectStateQueue.Enqueue(m_connectState);
                }
                NotifyConnectState();
                throw new IxraVoConnectionException(
                    m_id, "Failed to connect", e);
            }
            return retVal;
        }

        #endregion
    }

}
