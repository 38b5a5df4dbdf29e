/*
 * Carries messages over an injected transmitter and receiver. Sends pass straight to the
 * transmitter. Reads are queued as ReadOperation objects and served in order by a single
 * outstanding receive. DoneRead hands each received message to the head of the queue, or caches it
 * in m_message when nothing waits, and EnqueueReadOperation gives that cached message to the next
 * read. With ReadingEnabled, a background operation is queued again after each successful receive
 * and raises OnRead when it completes, so user reads are refused meanwhile. The queue, flags and
 * cache are guarded by m_readSubSystemLock, and Initialize starts receiving while Cleanup or
 * Dispose stop it, passing on to the next controllable layer.
 */
using System;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;

namespace PrireFen.IxraVo {
    public class IxraVoMessageTransport:IxraVoAbstractLayer,IIxraVoMessageTransport,IIxraVoControllableLayer,IDisposable {

        #region internal members

        /// <summary>
        /// Every send method forwards to this unchanged.
        /// </summary>
        protected IIxraVoMessageTransmitter m_transmitter;
        /// <summary>
        /// The source of received data; StartNewRead keeps at most one of its reads outstanding,
        /// and its CreateEmptyMessage supplies the buffers for receives, cached copies and
        /// background operations.
        /// </summary>
        protected IIxraVoMessageReceiver m_receiver;
        #endregion

        private IxraVoReadDelegate onReadDelegate;

        /// <summary>
        /// Called when a data is read from the underlying stream. This only happens when the
        /// client/server is on background read mode.
        /// </summary>
        public event IxraVoReadDelegate OnRead {
            // Synchronized accessors lock this instance, so concurrent subscriptions do not lose
            // each other's handlers; the notify methods copy the delegate into a local first, so a
            // removal between the null check and the call cannot make them call null.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onReadDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onReadDelegate -= value; }
        }

        /// <summary>
        /// Raised only for completions of AsyncSend, through DoneAsyncSend.
        /// </summary>
        private IxraVoSendDoneDelegate onSendDoneDelegate;

        public event IxraVoSendDoneDelegate OnSendDone {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onSendDoneDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onSendDoneDelegate -= value; }
        }

        private IxraVoErrorDelegate onErrorDelegate;

        public event IxraVoErrorDelegate OnError {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onErrorDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onErrorDelegate -= value; }
        }

        /// <summary>
        /// While true, BeginRead and SyncRead throw, and each successful receive queues a new
        /// background operation.
        /// </summary>
        protected bool m_readingEnabled = false;

        protected object m_readSubSystemLock = new Object();

        #region readsubsystem members
        /// <summary>
        /// ReadOperations in arrival order; the head is the one the outstanding receive fills, and
        /// GetNextReadOperationLocked drops cancelled entries from the front.
        /// </summary>
        protected Queue m_readQueue = new Queue();
        protected AsyncCallback m_readDone;
        protected AsyncCallback m_sendDone;
        protected AsyncCallback m_asyncSendDone;
        protected AsyncCallback m_backgroundReadDone;
        /// <summary>
        /// Set once by Dispose; Initialize does nothing afterwards, and only ConfigureLayer clears
        /// it.
        /// </summary>
        protected bool m_isDisposed = false;
        /// <summary>
        /// While true, DoneRead discards completed receives and StartNewRead begins none.
        /// </summary>
        protected bool m_isReadingStopped = false;
        protected IIxraVoControllableLayer m_nextControllable;
        /// <summary>
        /// Replaced by each EnqueueNewBackGroundRead and cancelled when ReadingEnabled is turned
        /// off.
        /// </summary>
        protected ReadOperation m_backgroundReadOperation;
        /// <summary>
        /// A copy of a message that arrived while no read was queued, with its size in
        /// m_sizeOfMessage; null when nothing is cached.
        /// </summary>
        protected IIxraVoMessage m_message;
        protected int m_sizeOfMessage;
        /// <summary>
        /// Either 0 or 1 and changed only through Interlocked; 1 while a receiver BeginRead is
        /// outstanding.
        /// </summary>
        protected int m_receivePending;
        #endregion

        public IxraVoMessageTransport()
            : base() {
            Init();
        }
        /// <summary>
        /// The completion delegates are built once here and reused by every receive and AsyncSend.
        /// </summary>
        protected void Init() {
            m_readDone = new AsyncCallback(DoneRead);
            m_asyncSendDone = new AsyncCallback(DoneAsyncSend);
            m_backgroundReadDone = new AsyncCallback(BackgroundReadDone);

        }


        /// <summary>
        /// A configured layer starts with reading neither disposed nor stopped and with background
        /// reading off.
        /// </summary>
        protected override void ConfigureLayer(IxraVoLayerConfig config_) {
            lock (m_readSubSystemLock) {
                m_isDisposed = false;
                m_isReadingStopped = false;
                m_readingEnabled = false;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body only once; the next layer is cleaned up before reading stops, all under
        /// the read lock.
        /// </summary>
        protected virtual void Dispose(bool disposing_) {

            lock (m_readSubSystemLock) {
                if (!m_isDisposed) {
                    if (disposing_) {
                        if (m_nextControllable != null) {
                            m_nextControllable.Cleanup();
                        }
                        StopReading();
                    }
                    m_isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Does nothing once reading is stopped, which also keeps a repeated Cleanup from being
        /// passed down the chain again.
        /// </summary>
        void IIxraVoControllableLayer.Cleanup() {
            lock (m_readSubSystemLock) {
                if (!m_isReadingStopped) {
                    StopReading();
                    if (m_nextControllable != null) {
                        m_nextControllable.Cleanup();
                    }
                }
            }
        }

        /// <summary>
        /// The caller holds the read lock. The flag is set first so that receives completing later
        /// are discarded by DoneRead.
        /// </summary>
        protected void StopReading() {
            m_isReadingStopped = true;
            ReadOperation nextReadOp;
            // This loop ends only because Cancel marks the head cancelled, and the next
            // GetNextReadOperationLocked call then dequeues it. A read the caller waits on also
            // fails, so its callback runs and its EndRead returns; the background operation is
            // only cancelled, as turning reading off does.
            while (null != (nextReadOp = GetNextReadOperationLocked())) {
                using(nextReadOp) {
                    if (!nextReadOp.Cancel() && nextReadOp != m_backgroundReadOperation) {
                        nextReadOp.Exception = new IxraVoBrokenPipeException(m_id, "IxraVoMessageTransport stopped reading");
                        nextReadOp.InvokeCallbacks();
                    }
                }
            }
        }


        /// <summary>
        /// The clone is a fresh instance, with no handlers or injected layers copied from this one.
        /// </summary>
        protected override IxraVoAbstractLayer CloneAbstractLayer() {
            return new IxraVoMessageTransport();
        }


        /// <summary>
        /// Optional downstream layer that Initialize, Cleanup and Dispose pass their calls on to.
        /// </summary>
        [IxraVoOptionalLayerDependency]
        public IIxraVoControllableLayer ControllableLayer {
            set { m_nextControllable = value; }
        }

        [IxraVoLayerDependency]
        public IIxraVoMessageTransmitter MessageTransmitter {
            set { m_transmitter = value; }
        }

        [IxraVoLayerDependency(typeof(IIxraVoMessageReceiver))]
        public IIxraVoMessageReceiver MessageReceiver {
            set { m_receiver = value; }
        }

        /// <summary>
        /// Clears the stopped flag but starts a receive, and initializes the next layer, only when
        /// background reading is on.
        /// </summary>
        void IIxraVoControllableLayer.Initialize() {
            lock (m_readSubSystemLock) {
                if (m_isDisposed) {
                    return;
                }
                m_isReadingStopped = false;
                if (m_readingEnabled) {
                    StartNewRead();
                    if (null != m_nextControllable) {
                        m_nextControllable.Initialize();
                    }
                }

            }
        }

        /// <summary>
        /// Takes the read lock itself, so it may be called with or without it held.
        /// </summary>
        protected void StartNewRead() {
            Queue failedReads = null;
            lock (m_readSubSystemLock) {
                if (m_isReadingStopped) {
                    return;
                }
                // The exchange lets only one caller start a receive: with m_receivePending at 0
                // the first caller sets it to 1 and calls BeginRead, while a second caller sees 1
                // and does nothing until DoneRead resets it.
                if (Interlocked.CompareExchange(ref m_receivePending, 1, 0) == 0) {
                    try {
                        IIxraVoMessage newMessageToRead = m_receiver.CreateEmptyMessage();
                        m_receiver.BeginRead(newMessageToRead, m_readDone, newMessageToRead);
                    } catch (Exception e) {
                        // No receive is running, so the next read can start one. The reads that
                        // waited for it fail with its error, as when a receive fails; with none
                        // waiting, the failure is reported as a failed background receive is.
                        Interlocked.Exchange(ref m_receivePending, 0);
                        failedReads = FailQueuedReadsLocked(e);
                        if (0 == failedReads.Count) {
                            ErrorNotify(IxraVoConnectionErrorEnum.READ_ERROR, e, null);
                        }
                    }
                }

            }
            if (null != failedReads) {
                foreach (ReadOperation failedRead in failedReads) {
                    failedRead.InvokeCallbacks();
                }
            }
        }

        //sending functions

        public IAsyncResult BeginSend(IIxraVoMessage message_, AsyncCallback cb_, object state_) {
            // The transmitter's result is returned as is, so EndSend must be given to the same
            // transmitter through this class.
            return m_transmitter.BeginSend(message_, cb_, state_);
        }


        public int EndSend(IAsyncResult res_) {
            return m_transmitter.EndSend(res_);
        }
        public int SyncSend(IIxraVoMessage message_, int timeoutMilliSeconds_) {
            return m_transmitter.SyncSend(message_, timeoutMilliSeconds_);
        }

        /// <summary>
        /// Fire-and-forget: the outcome arrives only through OnSendDone, or through OnError as
        /// WRITE_ERROR, each carrying state_.
        /// </summary>
        public void AsyncSend(IIxraVoMessage message_, object state_) {
            m_transmitter.BeginSend(message_, m_asyncSendDone, state_);
        }
        /// <summary>
        /// Sends completed size and user state to OnSendDone; any exception from EndSend becomes a
        /// WRITE_ERROR with the same state.
        /// </summary>
        protected void DoneAsyncSend(IAsyncResult res_) {
            try {
                int size = ((IIxraVoMessageTransport)this).EndSend(res_);
                DoneSendNotify(new IxraVoSendDoneEventArgs(m_id, size, res_.AsyncState));
            } catch (Exception e) {
                ErrorNotify(IxraVoConnectionErrorEnum.WRITE_ERROR, e, res_.AsyncState);
            }
        }
        protected void DoneSendNotify(Object state_) {
            IxraVoSendDoneDelegate sd = onSendDoneDelegate;
            if (null != sd) {
                sd(m_callAs, (IxraVoSendDoneEventArgs)state_);
            }
        }



        //reading functions
        public int SyncRead(IIxraVoMessage message_, int timeoutMilliSeconds_) {
            // Sync reads share the queue with BeginRead, so they are refused while the background
            // reader owns it.
            if (ReadingEnabled) {
                throw new IxraVoInvalidOperationException(m_id, "Cannot do a sync read if reading is enabled");
            }
            // No callback or state; the caller waits on the operation instead.
            ReadOperation newOp = new ReadOperation(null, null, message_);
            EnqueueReadOperation(newOp);
            // On timeout TryToComplete marks the operation cancelled, so a later receive skips it
            // rather than filling it.
            if (!newOp.TryToComplete(timeoutMilliSeconds_)) {
                throw new IxraVoTimeOutException(m_id, "SyncRead did not complete in the specified time");
            }
            EndRead(newOp);
            return newOp.m_result;
        }

        /// <summary>
        /// The returned operation may already be complete, with its callback already run, when a
        /// cached message was waiting.
        /// </summary>
        public IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_) {
            if (ReadingEnabled) {
                throw new IxraVoInvalidOperationException(m_id, "You can't read when the background reader is on, or you have already started a read");
            }
            ReadOperation newOp = new ReadOperation(cb_, state_, message_);
            EnqueueReadOperation(newOp);
            return newOp;
        }
        /// <summary>
        /// The result is the size that DoneRead or EnqueueReadOperation stored, after EndOperation
        /// has run.
        /// </summary>
        public int EndRead(IAsyncResult res_) {
            ReadOperation op = (ReadOperation)res_;
            op.EndOperation();

            return op.m_result;
        }

        protected void DoneRead(IAsyncResult res_) {
            // Reset before the lock so the StartNewRead calls at the end of this method, and any
            // made from callbacks, can begin the next receive.
            Interlocked.Exchange(ref m_receivePending, 0);
            Exception ex = null;
            bool notifyUser = false;
            bool startNewRead = false;
            ReadOperation nextReadOp = null;
            Queue failedReads = null;
            int actualReadSize;
            IIxraVoMessage readMessage;
            lock (m_readSubSystemLock) {
                // After StopReading the received data is dropped and no further receive is
                // started.
                if (m_isReadingStopped) {
                    return;
                }
                // The head comes back with its own lock held; each using block below releases it.
                nextReadOp = GetNextReadOperationLocked();
                actualReadSize = 0;
                try {
                    actualReadSize = m_receiver.EndRead(res_);
                } catch (Exception exc) {
                    ex = exc;
                }
                // On error no new receive is started; reading resumes only through a later enqueue
                // or Initialize.
                if (null != ex) {
                    if (null != nextReadOp) {
                        using (nextReadOp) {
                            nextReadOp.Exception = ex;
                            nextReadOp.SignalDone();
                            m_readQueue.Dequeue();
                            notifyUser = true;
                        }
                        // No receive is started for the reads queued behind it, so they fail with
                        // the same error instead of waiting for ever.
                        failedReads = FailQueuedReadsLocked(ex);
                    } else if (!m_readingEnabled) {
                        // With nobody waiting and background reading off, the error is dropped
                        // silently.
                        return;
                    }

                } else {
                    // The receiver's buffer is the state passed to BeginRead, so the data is
                    // copied out of it rather than kept.
                    readMessage = (IIxraVoMessage)res_.AsyncState;
                    if (null == nextReadOp) {
                        // Kept until the next read is enqueued, for example 40 bytes read with an
                        // empty queue leave a copy here and m_sizeOfMessage at 40.
                        m_message = m_receiver.CreateEmptyMessage();
                        m_message.Assign(readMessage);
                        m_sizeOfMessage = actualReadSize;
                    } else {
                        using (nextReadOp) {
                            nextReadOp.m_message.Assign(readMessage);
                            nextReadOp.m_result = actualReadSize;
                            nextReadOp.SignalDone();
                            notifyUser = true;
                            m_readQueue.Dequeue();
                            // Another receive is needed when reads still wait or the background
                            // cycle is running.
                            if (m_readingEnabled || m_readQueue.Count > 0) {
                                startNewRead = true;
                            }
                            if (nextReadOp == m_backgroundReadOperation) {
                                startNewRead = true;
                            }
                        }
                    }
                }
            }
            // Callbacks run after the lock is released, the head first and then the reads failed
            // behind it.
            if (notifyUser) {
                nextReadOp.InvokeCallbacks();
                if (null != failedReads) {
                    foreach (ReadOperation failedRead in failedReads) {
                        failedRead.InvokeCallbacks();
                    }
                }
            } else if (null != ex) {
                // The background reader has no queued operation to carry the failure, so it is
                // reported here as BackgroundReadDone would.
                ErrorNotify(IxraVoConnectionErrorEnum.READ_ERROR, ex, null);
            }

            // Each successful receive queues a fresh background operation, which takes the message
            // held in m_message when no read was waiting. Errors stop this cycle.
            if (m_readingEnabled && null == ex) {
                EnqueueNewBackGroundRead();
            }

            if (startNewRead) {
                StartNewRead();
            }
        }

        /// <summary>
        /// Any failure ending the background operation, or from a read handler, is reported through
        /// OnError as READ_ERROR.
        /// </summary>
        protected void BackgroundReadDone(IAsyncResult res_) {
            try {
                m_backgroundReadOperation.EndOperation();
                // The message comes from the completed operation res_, which is the background
                // operation that EnqueueNewBackGroundRead queued.
                ReadNotify(((ReadOperation)res_).m_message);
            } catch (Exception exc) {
                ErrorNotify(IxraVoConnectionErrorEnum.READ_ERROR, exc, res_.AsyncState);
            }
        }


        protected void ErrorNotify(IxraVoConnectionErrorEnum error_) {
            ErrorNotify(error_, null, null);
        }
        /// <summary>
        /// state_ is passed through to the handlers unchanged, so AsyncSend errors carry the
        /// caller's own state.
        /// </summary>
        protected void ErrorNotify(IxraVoConnectionErrorEnum error_, Exception exception_, Object state_) {
            IxraVoErrorDelegate ed = onErrorDelegate;
            if (null != ed) {
                ed(m_callAs, new IxraVoErrorEventArgs(m_id, error_, exception_, state_));
            }
        }

        protected void ReadNotify(IIxraVoMessage readMessage_) {
            IxraVoReadDelegate rd = onReadDelegate;
            if (null != rd) {
                rd(m_callAs, new IxraVoReadEventArgs(m_id, readMessage_));
            }
        }

        protected void EnqueueNewBackGroundRead() {
            // Each cycle gets a new operation and buffer; the field always names the newest one,
            // which ReadingEnabled cancels.
            m_backgroundReadOperation = new ReadOperation(m_backgroundReadDone, null, m_receiver.CreateEmptyMessage());
            EnqueueReadOperation(m_backgroundReadOperation);
        }

        /// <summary>
        /// Returns the first operation that is not cancelled, with its monitor entered, and
        /// dequeues every cancelled one in front of it; null on an empty queue.
        /// </summary>
        protected ReadOperation GetNextReadOperationLocked() {
            if (0 == m_readQueue.Count) {
                return null;
            }
            ReadOperation nextOperation = (ReadOperation)m_readQueue.Peek();
            nextOperation.AcquireLock();
            if (nextOperation.Cancelled) {
                nextOperation.ReleaseLock();
                m_readQueue.Dequeue();
                return GetNextReadOperationLocked();
            }
            return nextOperation;
        }

        /// <summary>
        /// Fails every queued read with error_ and dequeues it. The caller holds the read lock and
        /// runs the returned reads' callbacks once it is released.
        /// </summary>
        protected Queue FailQueuedReadsLocked(Exception error_) {
            // The returned queue may be empty when nothing waited, which StartNewRead treats as a
            // background failure to report.
            Queue failedReads = new Queue();
            ReadOperation queuedOp;
            while (null != (queuedOp = GetNextReadOperationLocked())) {
                using (queuedOp) {
                    queuedOp.Exception = error_;
                    queuedOp.SignalDone();
                    m_readQueue.Dequeue();
                    failedReads.Enqueue(queuedOp);
                }
            }
            return failedReads;
        }

        /// <summary>
        /// Serves op_ from the cache when a message is waiting; otherwise op_ joins the queue and a
        /// receive is requested.
        /// </summary>
        protected void EnqueueReadOperation(ReadOperation op_) {
            bool result = false;
            bool enqueue = false;
            bool startNewRead = false;
            ReadOperation nextReadOp = null;
            lock (m_readSubSystemLock) {
                // With a cached message and an empty queue, op_ itself takes it and is never
                // queued. With reads already waiting, the head takes it and op_ goes to the back,
                // which keeps arrival order.
                if (null != m_message) {
                    result = true;
                    if (0 == m_readQueue.Count) {
                        nextReadOp = op_;
                    } else {
                        enqueue = true;
                        nextReadOp = GetNextReadOperationLocked();
                        m_readQueue.Dequeue();
                    }
                    using (nextReadOp.AcquireLock()) {
                        nextReadOp.m_message.Assign(m_message);
                        nextReadOp.m_result = m_sizeOfMessage;
                        m_message = null;
                        m_sizeOfMessage = 0;

                    }
                } else {
                    enqueue = true;
                }
                if (enqueue) {
                    m_readQueue.Enqueue(op_);
                }
                // Once the cache is used up a new receive is only needed for waiting reads, or to
                // keep the background cycle going.
                if (m_readQueue.Count > 0 || nextReadOp == m_backgroundReadOperation) {
                    startNewRead = true;
                }
            }
            // The served operation's callback runs on the enqueuing thread, before BeginRead
            // returns.
            if (result) {
                nextReadOp.InvokeCallbacks();
            }
            if (startNewRead) {
                StartNewRead();
            }
        }

        public bool ReadingEnabled {
            get {
                bool result;
                lock (m_readSubSystemLock) {
                    result = m_readingEnabled;
                }
                return result;
            }
            // Turning reading off cancels a background operation that no receive has filled yet.
            // Turning it on only sets the flag, and the cycle begins at Initialize or after the
            // next successful receive.
            set {
                lock (m_readSubSystemLock) {
                    if (!value && m_readingEnabled && m_backgroundReadOperation != null) {
                        m_backgroundReadOperation.Cancel();

                    }
                    m_readingEnabled = value;

                }

            }

        }
        /// <summary>
        /// A queued read: the message buffer to fill, the size read and done or cancelled flags
        /// guarded by its own monitor.
        /// </summary>
        protected class ReadOperation:IxraVoAsyncOperation,IDisposable {
            public IIxraVoMessage m_message;
            public int m_result;
            protected bool m_cancelled = false;
            protected bool m_isDone = false;
            public ReadOperation(AsyncCallback userCallback_, Object o_, IIxraVoMessage message_)
                : base(userCallback_, o_)
                
            {
                m_message = message_;
            }

            public bool Cancelled {
                get {
                    return m_cancelled;
                }
            }
            /// <summary>
            /// Called under the operation's lock, after the message and result or the Exception are
            /// set, so TryToComplete can no longer cancel it.
            /// </summary>
            public void SignalDone() {
                m_isDone = true;
            }

            /// <summary>
            /// Returns false only when this call marks the operation cancelled; true when it was
            /// already cancelled or has completed.
            /// </summary>
            public bool Cancel() {
                bool completed;
                if (m_cancelled) {
                    //already cancelled
                    completed = true;
                } else {
                    completed = TryToComplete(0);
                }
                return completed;
            }

            /// <summary>
            /// Returns true once the read has completed and false after marking it cancelled; a
            /// read filled just as the timeout ends counts as completed.
            /// </summary>
            public bool TryToComplete(int timeoutMilliSeconds_) {
                bool completed;
                if (AsyncWaitHandle.WaitOne(timeoutMilliSeconds_, true)) {
                    return true;
                }
                // The same monitor DoneRead holds while filling the operation, so filling and
                // cancelling cannot interleave.
                lock (this) {
                    if (m_isDone) {
                        //done is done, can't cancel
                        completed = true;
                    } else {
                        m_cancelled = true;
                        completed = false;
                    }

                }
                // Done but not yet signalled, as between SignalDone and the callbacks, so the wait
                // lasts until the handle is signalled.
                if (completed) {
                    AsyncWaitHandle.WaitOne();
                }
                return completed;
            }

            public void InvokeCallbacks() {
                OperationDoneNotifyUser();
            }


            /// <summary>
            /// Returns the operation so that a using block releases the monitor through Dispose.
            /// </summary>
            public ReadOperation AcquireLock() {
                Monitor.Enter(this);
                return this;
            }
            public void ReleaseLock() {
                Monitor.Exit(this);
            }
            public void Dispose() {
                ReleaseLock();
            }

        }



    }


}
