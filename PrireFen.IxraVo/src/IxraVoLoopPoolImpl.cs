/*
 * Runs an event loop on the .NET thread pool and system timers rather than on a loop thread of its
 * own. InvokeLater queues work items that the pool runs through WakeupExecuteResponse. Each
 * Callback* call wraps a System.Threading.Timer in an AddedTimer, which stays in m_timers until it
 * removes itself. Loop only blocks the caller until Quit sets m_loopHolder, then raises
 * OnLoopExit. A single shared instance comes from Instance.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Reflection;

namespace PrireFen.IxraVo {
    public class IxraVoLoopPoolImpl : IIxraVoLoop {
        /// <summary>
        /// This event is manual-reset and is never reset here, so once Quit is called every later
        /// Loop call returns at once.
        /// </summary>
        protected ManualResetEvent m_loopHolder = new ManualResetEvent(false);
        protected WaitCallback m_wakeup;
        /// <summary>
        /// Keys are AddedTimer objects and the values are unused. The table is locked whenever
        /// timers are added or removed.
        /// </summary>
        protected Hashtable m_timers = new Hashtable();

        protected static object m_creationLock = new Object();
        protected static bool m_created = false;
        protected static volatile IxraVoLoopPoolImpl m_instance = null;

        protected IxraVoLoopPoolImpl() {
            m_wakeup = new WaitCallback(WakeupExecuteResponse);
        }
        public static IxraVoLoopPoolImpl Instance() {
	        // Double-checked creation: m_created is tested again under the lock, so only one
	        // instance is built even when several threads call at once.
	        if(!m_created) {
                lock (m_creationLock) {
                    if (!m_created) {
                        m_instance = new IxraVoLoopPoolImpl();
                        m_created = true;
                    }
                }
	        }
	        return IxraVoLoopPoolImpl.m_instance;
        }

        #region IIxraVoLoop Members

        public void Loop() {
            m_loopHolder.WaitOne();
            IxraVoVoidObjectDelegate cb = OnLoopExit;
	        if(null != cb) {
		        cb(null);
	        }
        }

        public void CompleteAsyncOperationSynchronously(IAsyncResult res_) {
            res_.AsyncWaitHandle.WaitOne();
        }

        public void CompleteAsyncOperationSynchronously(IAsyncResult res_, int timeoutMillis_) {
            // WaitOne returns false when the timeout passes first, for example 500 ms with the
            // operation still pending, and that becomes IxraVoSyncTimeoutException. The operation
            // itself is left running.
            if(!res_.AsyncWaitHandle.WaitOne(timeoutMillis_, false)) {
                throw new IxraVoSyncTimeoutException();
            }
        }

        public void Quit() {
            m_loopHolder.Set();
        }

        public event IxraVoVoidObjectDelegate OnLoopExit;

        /// <summary>
        /// timeToRunAt_ is a delay in milliseconds used as the timer's due time, not a clock time.
        /// A period_ of 0 makes a one-shot timer, and a positive period repeats. The returned
        /// object is the handle for SetCallbackTag and CancelCallback.
        /// </summary>
        protected object AddTimeout(Int64 timeToRunAt_, Int64 period_, IxraVoTimerDelegate cb_, String tag_) {
	        AddedTimer t;
            // Timers are kept in the table so they stay referenced until they remove themselves.
            // The table is locked while the timer is made and added, so one due at once cannot
            // remove itself before it is in the table.
            lock (m_timers) {
                t = new AddedTimer(this, timeToRunAt_, period_, cb_, tag_);
                m_timers.Add(t, 0);
            }
	        return t;
        }
        public object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_) {
            return CallbackAt(time_, cb_, null);
        }
        public object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_, String tag_) {
            // A time in the past gives a delay of zero, so the callback runs at once.
            return CallbackAfterDelay(Math.Max(0L, (Int64)(time_ - System.DateTime.Now).TotalMilliseconds), cb_, tag_);
        }
        public object CallbackAfterDelay(Int64 delay_, IxraVoTimerDelegate cb_) {
            return CallbackAfterDelay(delay_, cb_, null);
        }
        public object CallbackAfterDelay(Int64 delay_, IxraVoTimerDelegate cb_, String tag_) {
            return AddTimeout(delay_, 0, cb_, tag_);
        }
        public object CallbackRepeatedly(Int64 delay_, IxraVoTimerDelegate cb_) {
            return CallbackRepeatedly(delay_, cb_, null);
        }
        public object CallbackRepeatedly(Int64 delay_, IxraVoTimerDelegate cb_, String tag_) {
            // The first run comes after delay_ and then every delay_. For example, 1000 gives runs
            // at about 1 s, 2 s and 3 s until cancelled.
            return AddTimeout(delay_, delay_, cb_, tag_);
        }

        public void SetCallbackTag(object id_, string tag_) {
            ((AddedTimer)id_).Tag = tag_;
        }

        /// <summary>
        /// Cancel only sets a flag. The timer is disposed and removed from the table the next time
        /// it fires, so a repeating timer wakes once more but does not call back.
        /// </summary>
        public void CancelCallback(object id_) {
            ((AddedTimer)id_).Cancel();
        }

        /// <summary>
        /// Always false, so code such as the TCP acceptor raises its events directly on whatever
        /// thread it is running on.
        /// </summary>
        public bool InvokeRequired {
            get {
                return false;
            }
        }
        public void InvokeLater(IxraVoVoidVoidDelegate cb_) {
            IxraVoInvokeVoid invoker = new IxraVoInvokeVoid(cb_);
            ThreadPool.QueueUserWorkItem(m_wakeup, invoker);
        }
        public void InvokeLater(Delegate cb_, params object[] params_) {
            ThreadPool.QueueUserWorkItem(m_wakeup, new IxraVoInvokeAny(cb_, params_));
        }
        public void InvokeLaterWithState(IxraVoVoidObjectDelegate cb_, Object state_) {
            ThreadPool.QueueUserWorkItem(m_wakeup, new IxraVoInvokeObject(cb_, state_));
        }
        /// <summary>
        /// Runs on a pool thread and casts the queued state to IIxraVoExecute. Any return value
        /// from Execute is dropped.
        /// </summary>
        protected void WakeupExecuteResponse(Object o_) {
	        IIxraVoExecute execute = (IIxraVoExecute)o_;
	        execute.Execute();
        }
        /// <summary>
        /// The DispatchCallback methods call the target at once on the current thread and hand any
        /// exception to LogAsyncFailure instead of letting it reach the caller.
        /// </summary>
        public void DispatchCallback(Delegate method_, params Object[] params_) {
            try {
                method_.DynamicInvoke(params_);
	        } catch (Exception ex) {
		        LogAsyncFailure(ex);
	        }
        }
        public void DispatchCallback(AsyncCallback cb_, IAsyncResult res_) {
	        try {
		        cb_(res_);
	        } catch (Exception ex) {
		        LogAsyncFailure(ex);
	        }
        }
        public void DispatchCallback(IxraVoVoidVoidDelegate cb_) {
	        try {
		        cb_();
	        } catch (Exception ex) {
		        LogAsyncFailure(ex);
	        }
        }
        public void DispatchCallbackWithState(IxraVoVoidObjectDelegate cb_, Object o_) {
	        try {
		        cb_(o_);
	        } catch (Exception ex) {
		        LogAsyncFailure(ex);
	        }
        }
        protected void LogAsyncFailure(Exception e_) {
        }

        /// <summary>
        /// DynamicInvoke wraps a failure thrown by the target in TargetInvocationException. That
        /// wrapper is unpacked, so IxraVoInvocationException carries the target's own exception.
        /// Other exceptions, such as a wrong argument count, pass through unchanged.
        /// </summary>
        public object Invoke(Delegate method_, params object[] args_) {
            object ret;
            try {
                ret = method_.DynamicInvoke(args_);
            } catch(TargetInvocationException ex) {
                throw new IxraVoInvocationException(ex.InnerException);
            }
            return ret;
        }
        /// <summary>
        /// Unlike the Dispatch methods, the Invoke methods report a callback's failure to the
        /// caller as IxraVoInvocationException.
        /// </summary>
        public void Invoke(IxraVoVoidVoidDelegate cb_) {
            try {
                cb_();
            } catch(Exception e) {
                throw new IxraVoInvocationException(e);
            }
        }
        public void InvokeWithState(IxraVoVoidObjectDelegate cb_, Object state_) {
            try {
                cb_(state_);
            } catch(Exception e) {
                throw new IxraVoInvocationException(e);
            }
        }

        public bool IsRunning {
            get {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Wraps one System.Threading.Timer. Process is its callback and runs on a pool thread, so
        /// a slow repeating callback can overlap with its own next run.
        /// </summary>
        protected class AddedTimer {
            protected Int64 m_period;
            protected Int64 m_timeToRunAt;
            protected IxraVoTimerDelegate m_cb;
            protected IxraVoTimerEventArgs m_tag;
            protected bool m_cancelled;
            protected Timer m_timer;
            protected IxraVoLoopPoolImpl m_parent;

            public AddedTimer(IxraVoLoopPoolImpl parent_, Int64 timeToRunAt_, Int64 period_, IxraVoTimerDelegate cb_, String tag_)
            {
                m_parent = parent_;
                m_cb = cb_;
                m_period = period_;
                m_timeToRunAt = timeToRunAt_;
                // The tag args object is made once and passed to every callback. Tag later
                // replaces only its ID.
                m_tag = new IxraVoTimerEventArgs(new IxraVoID(tag_));
                m_cancelled = false;
                // The timer starts counting as soon as it is built, which is why AddTimeout holds
                // the table lock around this constructor.
                m_timer = new Timer(new TimerCallback(Process), null, timeToRunAt_, period_);
            }
            public String Tag
            {
                set
                {
                    lock (this)
                    {
                        m_tag.ID = new IxraVoID(value);
                    }
                }
            }
            public Int64 TimeToRunAt
            {
                get
                {
                    Int64 timeToRunAt;
                    lock (this)
                    {
                        timeToRunAt = m_timeToRunAt;
                    }
                    return timeToRunAt;
                }
                set
                {
                    lock (this)
                    {
                        m_timeToRunAt = value;
                    }
                }
            }
            public void Cancel()
            {
                lock (this)
                {
                    m_cancelled = true;
                }
            }

            public void Process(Object o_)
            {
                if (m_cancelled)
                {
                    // Disposing and removing happen under the table lock so they cannot interleave
                    // with an add.
                    lock (m_parent.m_timers)
                    {
                        m_timer.Dispose();
                        m_parent.m_timers.Remove(this);
                    }
                }
                else
                {
                    m_cb(this, m_tag);
                    // For a one-shot timer, the first run cancels and then calls Process again.
                    // That call takes the cancelled branch and disposes and removes the timer.
                    if (0 == m_period)
                    {
                        Cancel();
                        Process(null);
                    }
                }
            }
            /// <summary>
            /// The hash follows the tag args object, which Tag keeps and only gives a new ID, so a
            /// timer whose tag is changed is still found in the table.
            /// </summary>
            public override Int32 GetHashCode()
            {
                Int32 hc;
                if (null != m_tag)
                {
                    hc = m_tag.GetHashCode();
                }
                else
                {
                    hc = 0;
                }
                return hc;
            }
        }
    }
}
