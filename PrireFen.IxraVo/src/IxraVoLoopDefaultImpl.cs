using System;
using System.Threading;
using System.Collections;

namespace PrireFen.IxraVo{
    /// <summary>
    /// The loop thread drains the invoke queue and runs due timers. Other threads only enqueue
    /// work, register or cancel timers, and wake the loop through m_throttle.
    /// </summary>
    public class IxraVoLoopDefaultImpl : IxraVoLoopWithAffinityBase, IIxraVoLoopWithAffinity
    {
        /// <summary>
        /// File time and DateTime ticks count 100 ns units, so 10,000 of them make a millisecond.
        /// All timer times here are milliseconds since the file-time epoch, i.e. ToFileTime() /
        /// 10000.
        /// </summary>
        protected static readonly long TICKS_IN_MILLISEC = 10000L;
        /// <summary>
        /// Longest sleep in milliseconds (two minutes) when no timer is queued, so an idle loop
        /// still wakes up now and then.
        /// </summary>
        protected static readonly long DEFAULT_TIME_OUT = 120000L;

        /// <summary>
        /// Slot 0 is always m_throttle. Slot 1 holds the handle of the operation being completed
        /// synchronously and is assigned before each WaitAny on this array.
        /// </summary>
        protected WaitHandle[] m_syncWaitHandles;
        /// <summary>
        /// Auto-reset: one Set releases one wait, and several Sets before a wait collapse into one.
        /// This is why the drain loop empties the whole queue on every wakeup.
        /// </summary>
        protected AutoResetEvent m_throttle = new AutoResetEvent(false);
        protected bool m_continueLooping = true;
        /// <summary>
        /// Synchronized so any thread may enqueue while the loop thread dequeues.
        /// </summary>
        protected Queue m_invokeQueue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Reused scratch list for due timers. Only the loop thread touches it, and
        /// ProcessTimedCallbacks leaves it empty again.
        /// </summary>
        protected ArrayList m_callbackWorklist = new ArrayList();
        /// <summary>
        /// Kept sorted by TimeToRunAt, earliest first, so index 0 is always the next timer due.
        /// Guarded by m_timedCallbackListLock.
        /// </summary>
        protected ArrayList m_timedCallbackList = new ArrayList();
        protected ReaderWriterLock m_timedCallbackListLock = new ReaderWriterLock();

        /// <summary>
        /// Create a new, default loop and associate it with this thread.
        /// </summary>
        public IxraVoLoopDefaultImpl()
        {
            m_syncWaitHandles = new WaitHandle[] { m_throttle, null };
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~IxraVoLoopDefaultImpl()
        {
            Dispose(false);
        }

        //
        // Retrieves the loop associated with the current thread, if any.
        // If no loop is currently associated with the current thread, an exception is thrown.
        //
        public static IxraVoLoopDefaultImpl GetLoopForCurrentThread()
        {
            // Check if there's loop associated with this thread.
            var loop = GetLoop() as IxraVoLoopDefaultImpl;
            // Also null when this thread's slot holds a loop of another type.
            if (null == loop)
            {
                // We have a problem here, as the loop is not attached to this thread yet.
                throw new IxraVoLoopNotFoundException("No default loop is found in current thread.");
            }

            return loop;
        }

        /// When a user's code is "hooked" into a link via the OnReceived callback,
        /// the channel is left open, waiting after the callback function returns for
        /// more incoming messages. In this case after the socket has been fully
        /// closed, the callback is still invoked (with loop_ being null).
        /// LoopExistsForCurrentThread can then be used to gracefully interpret this:
        /// if (IxraVoLoop.LoopExistsForCurrentThread) {...}
        public static bool LoopExistsForCurrentThread => GetLoop() is IxraVoLoopDefaultImpl;

        /// <summary>
        /// The entry point to the event scheduler. It runs until there are no
        /// more channels associated with it that in turn depends on this loop.
        /// </summary>
        public void Loop()
        {
            if (m_disposed)
            {
                throw new IxraVoException("The loop is disposed, you cannon run a disposed loop");
            }

            // We don't let other loops go for this.
            if (this != (Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop))
            {
                throw new IxraVoLoopWrongThreadException();
            }

            // Runs the loop until told to quit.
            OuterLoop();

            // Copy to a local so an unsubscribe between the null check and the call cannot leave a
            // null delegate.
            var onLoopExit = OnLoopExit;
            if (null != onLoopExit)
            {
                // Only if it was normal exit. Not when exited
                // because of SyncWait.
                onLoopExit(null);
            }
        }

        /// <summary>
        /// Called to make a blocking call. It is only used by the asynchronous operations
        /// for supporting their synchronous counterpart.
        /// </summary>
        /// <param name="res_">The pending operation we want to wait for, or a loop that has been quit..</param>
        public void CompleteAsyncOperationSynchronously(IAsyncResult res_)
        {
            // Off the loop thread nothing here pumps callbacks, so a plain blocking wait is
            // enough.
            if (this != (Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop))
            {
                // not a loop thread.. not sure what'll happen, but as long as the channel is Monitor protected,
                // I don't think there's going to be problem...
                res_.AsyncWaitHandle.WaitOne();
                return;
            }

            // On the loop thread the wait has to keep running queued invokes and timers through
            // InnerLoop. A plain block would stall every callback this thread is meant to run.
            m_syncWaitHandles[1] = res_.AsyncWaitHandle;
            while (true)
            {
                // Wait for one of the channels to become signalled with a finished I/O task
                // at which point the handler will terminate the loop... This gives control
                // back to the blocked SyncXXX function to check if the channel is done and return
                // the appropriate call status...
                WaitHandle.WaitAny(m_syncWaitHandles);

                // A collection, even a sync-collection, is not guaranteed to be safe for
                // enumeration even under the locking discipline, so we call users back outside
                // the enumeration. As soon as a callback has changed the collection or terminated
                // the loop we exit.
                if (res_.IsCompleted)
                {
                    return;
                }

                // Passing true makes MultiplexAndDispatch poll with a zero wait, since the waiting
                // already happened above.
                InnerLoop(true);
            }
        }
        
        /// <summary>
        /// Called to make a blocking call. It is only used by the asynchronous operations
        /// for supporting their synchronous counterpart.
        /// </summary>
        /// <param name="res_">The pending operation we want to wait for.</param>
        /// <param name="timeoutMillis_">The timeout value in milliseconds.</param>
        public void CompleteAsyncOperationSynchronously(IAsyncResult res_, int timeoutMillis_)
        {
            if (this != (Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop))
            {
                // not a loop thread.. not sure what'll happen, but as long as the channel is Monitor protected,
                // I don't think there's going to be problem...
                if (!res_.AsyncWaitHandle.WaitOne(timeoutMillis_, false))
                {
                    throw new IxraVoSyncTimeoutException();
                }

                return;
            }

            m_syncWaitHandles[1] = res_.AsyncWaitHandle;
            var milliseconds = timeoutMillis_;
            while (true)
            {
                // The budget shrinks by the time each pass took, WaitAny and InnerLoop together.
                // Example: with 1000 ms given and a pass taking 300 ms, the next WaitAny gets 700
                // ms. Fractions of a millisecond are dropped by the int cast.
                var start = DateTime.Now;

                // Wait for one of the channels to become signalled with a finished I/O task
                // at which point the handler will terminate the loop... This gives control
                // back to the blocked SyncXXX function to check if the channel is done and return
                // the appropriate call status...
                var status = WaitHandle.WaitAny(m_syncWaitHandles, milliseconds, true);

                if (status == WaitHandle.WaitTimeout)
                {
                    throw new IxraVoSyncTimeoutException();
                }

                // A collection, even a sync-collection, is not guaranteed to be safe for
                // enumeration even under the locking discipline, so we call users back outside
                // the enumeration. As soon as a callback has changed the collection or terminated
                // the loop we exit.
                if (res_.IsCompleted)
                {
                    return;
                }

                InnerLoop(true);

                milliseconds -= (int)(DateTime.Now - start).TotalMilliseconds;
                if (milliseconds <= 0)
                {
                    throw new IxraVoSyncTimeoutException();
                }
            }
        }
        
        /// <summary>
        /// Asks the loop to quit. Might not quit immediately, but stop the loop
        /// when it returns to its beginning, i.e. after the current (if any) iteration.
        /// </summary>
        public void Quit()
        {
            // Only clears the flag. OuterLoop tests it before each iteration, so the current one
            // finishes first. A call from another thread also wakes a sleeping loop, so it notices
            // without waiting for the next timer.
            m_continueLooping = false;
            WakeupIfNotInLoop();
        }

        /// <summary>
        /// It feels that loop termination does not really fit in elsewhere.
        /// The event is called right before closing the loop down. This
        /// event is sort of mandatory in the case of running System.Windows.Forms in
        /// the same process, as &lt;Application.Run&gt; must be called from each running
        /// thread.
        /// </summary>
        public event IxraVoVoidObjectDelegate OnLoopExit;

        /// <summary>
        /// Synchronized callback registration. If time_ is in the past, the
        /// callback is made as soon as the thread gets around to it.
        /// </summary>
        /// <param name="time_">An indicator of when you want the callback to be made.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_)
        {
            return CallbackAt(time_, cb_, null);
        }
        
        /// <summary>
        /// Synchronized callback registration. If time_ is in the past, the
        /// callback is made as soon as the thread gets around to it.
        /// </summary>
        /// <param name="time_">An indicator of when you want the callback to be made.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <param name="tag_">An application identifier of whatever.</param>
        /// <returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_, string tag_)
        {
            // A time in the past gives a negative delay, which is already due and runs on the next
            // timer pass. Example: time_ two seconds ago gives a delay of -2000.
            return CallbackAfterDelay((long)(time_ - DateTime.Now).TotalMilliseconds, cb_, tag_);
        }
        
        /// <summary>
        /// Synchronized callback registration. If delay_ is zero, the callback
        /// is invoked the first chance.
        /// </summary>
        /// <param name="delay_">The delay in milliseconds.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackAfterDelay(long delay_, IxraVoTimerDelegate cb_)
        {
            return CallbackAfterDelay(delay_, cb_, null);
        }
        
        /// <summary>
        /// Synchronized callback registration. If delay_ is zero, the callback
        /// is invoked the first chance.
        /// </summary>
        /// <param name="delay_">The delay in milliseconds.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <param name="tag_">An application identifier of whatever.</param>
        /// <returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackAfterDelay(long delay_, IxraVoTimerDelegate cb_, string tag_)
        {
            // Milliseconds since the file-time epoch. Period 0 marks a one-shot callback.
            var now = DateTime.Now.ToFileTime() / TICKS_IN_MILLISEC;
            return AddTimeout(now + delay_, 0, cb_, tag_);
        }

        /// <summary>
        /// Synchronized callback registration. If delay_ is zero, the callback
        /// is invoked the first chance.
        /// </summary>
        /// <param name="delay_">The interval in milliseconds between successive callbacks.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackRepeatedly(long delay_, IxraVoTimerDelegate cb_)
        {
            return CallbackRepeatedly(delay_, cb_, null);
        }

        /// <summary>
        /// Synchronized callback registration. If delay_ is zero, the callback
        /// is invoked as fast as possible.
        /// </summary>
        /// <param name="delay_">The interval in milliseconds between successive callbacks.</param>
        /// <param name="cb_">The callback to make.</param>
        /// <param name="tag_">An application identifier of whatever.</param>
        ///<returns>A handle that can be used in CancelTimerCb().</returns>
        public object CallbackRepeatedly(long delay_, IxraVoTimerDelegate cb_, string tag_)
        {
            // The first call comes one period after registration, then one every delay_ ms.
            // Example: delay_ 500 registered at T runs at T+500, T+1000, and so on.
            var now = DateTime.Now.ToFileTime() / TICKS_IN_MILLISEC;
            return AddTimeout(now + delay_, delay_, cb_, tag_);
        }
        
        /// <summary>
        /// Synchronized callback tag update.
        /// </summary>
        /// <param name="id_">The handle for a registered timer function as returned by CallbackRepeatedly().</param>
        /// <param name="tag_">The new tag identifier.</param>
        public void SetCallbackTag(object id_, string tag_)
        {
            ((TimedCallback)id_).Tag = tag_;
        }

        /// <summary>
        /// Synchronized callback registration cancellation. Should not be used
        /// to unregister callbacks for channel instances, i.e. not from a OnDeleivered
        /// OnDisconnect or OnSent. This might cause the channel instance to deallocate
        /// itself.
        /// </summary>
        /// <param name="id_">The handle for a registered timer function as returned by CallbackAt...</param>
        public void CancelCallback(object id_)
        {
            ((TimedCallback)id_).Cancel();
        }

        protected void DoWakeup()
        {
            m_throttle.Set();
        }

        /// <summary>
        /// Indicates whether the current thread is the one the channel is running
        /// on, or if the channel is invoked from another thread.
        /// </summary>
        /// <value>True if current thread is not the loop thread, False if that is the case.</value>
        public bool InvokeRequired => (this != (Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop));

        /// <summary>
        /// Invokes the callback on the loop thread, sometime in the future. This
        /// method is especially useful for calling a callback from another thread.
        /// </summary>
        /// <param name="cb_">A callback to be invoked.</param>
        /// <param name="params_">A number of parameters to pass to the callback..</param>
        public void InvokeLater(Delegate cb_, params object[] params_)
        {
            DispatchCallback(cb_, params_);
        }
        
        /// <summary>
        /// Invokes the callback on the loop thread, sometime in the future. This
        /// method is especially useful for calling a callback from another thread.
        /// </summary>
        /// <param name="cb_">A callback to be invoked.</param>
        public void InvokeLater(IxraVoVoidVoidDelegate cb_)
        {
            DispatchCallback(cb_);
        }
        
        /// <summary>
        /// Invokes the callback on the loop thread, sometime in the future. This
        /// method is especially useful for calling a callback from another thread.
        /// </summary>
        /// <param name="cb_">A callback to be invoked.</param>
        /// <param name="o_">An object for the callee's state.</param>
        public void InvokeLaterWithState(IxraVoVoidObjectDelegate cb_, object o_)
        {
            DispatchCallback(cb_, o_);
        }

        /// <summary>
        /// Puts a callback on the queue of calbacks to invoke, and
        /// wakes up the loop if its sleeping.
        /// </summary>
        /// <param name="cb_">The callback to make on the channel's thread.</param>
        /// <param name="res_">Status information about a channel operation...</param>
        public void DispatchCallback(AsyncCallback cb_, IAsyncResult res_)
        {
            // A null callback is dropped silently: nothing is queued and the loop is not woken.
            if (null == cb_)
            {
                return;
            }

            // Enqueue before Set, so the woken loop always finds the item.
            m_invokeQueue.Enqueue(new IxraVoInvokeAsync(cb_, res_));
            m_throttle.Set();
        }

        /// <summary>
        /// Puts a callback with its parameters on the queue of callbacks to invoke, and wakes up
        /// the loop if it is sleeping.
        /// </summary>
        public void DispatchCallback(Delegate method_, params object[] args_)
        {
            m_invokeQueue.Enqueue(new IxraVoInvokeAny(method_, args_));
            m_throttle.Set();
        }

        public void DispatchCallback(IxraVoVoidVoidDelegate cb_)
        {
            m_invokeQueue.Enqueue(new IxraVoInvokeVoid(cb_));
            m_throttle.Set();
        }

        public void DispatchCallbackWithState(IxraVoVoidObjectDelegate cb_, object state_)
        {
            m_invokeQueue.Enqueue(new IxraVoInvokeObject(cb_, state_));
            m_throttle.Set();
        }

        /// <summary>
        /// Runs the callback on the loop thread and waits for its result. On the loop thread it
        /// runs at once; from another thread the call blocks until the loop has run it. An
        /// exception of the callback is rethrown wrapped in an IxraVoInvocationException.
        /// </summary>
        public object Invoke(Delegate method_, params object[] args_)
        {
            return InvokeAndWait(new IxraVoInvokeAny(method_, args_));
        }

        public void Invoke(IxraVoVoidVoidDelegate cb_)
        {
            InvokeAndWait(new IxraVoInvokeVoid(cb_));
        }

        public void InvokeWithState(IxraVoVoidObjectDelegate cb_, object state_)
        {
            InvokeAndWait(new IxraVoInvokeObject(cb_, state_));
        }

        protected object InvokeAndWait(IIxraVoExecute execute_)
        {
            var call = new IxraVoInvokeSynchronising(execute_);
            if (InvokeRequired)
            {
                m_invokeQueue.Enqueue(call);
                m_throttle.Set();
            }
            else
            {
                call.Execute();
            }

            return call.WaitUntilDone();
        }
        
        /// <summary>
        /// Is the loop running?
        /// </summary>
        public bool IsRunning => m_continueLooping;

        protected void WakeupIfNotInLoop()
        {
            // When the loop thread runs this it is not sleeping, so only calls from other threads
            // need to set the throttle.
            if (InvokeRequired)
            {
                DoWakeup();
            }
        }
        
        /// <summary>
        /// Which is the first moment we must check for something going on?
        /// This is either the end of the next interval or the time of the
        /// next scheduled notification, whichever is earlier.
        /// </summary>
        protected int NextScheduledNotification()
        {
            var waittime = DEFAULT_TIME_OUT;   
            
            // Check in on how long we have to wait for the next event.. we can't sleep forever, as there
            // are invoke request that does not wake up this thread...
            m_timedCallbackListLock.AcquireReaderLock(-1);
            try
            {
                if (0 != m_timedCallbackList.Count)
                {
                    var cb = (TimedCallback)m_timedCallbackList[0];
                    // Example: a first timer due 1500 ms from now gives a wait of 1500. An overdue
                    // one gives 0, so the loop polls without sleeping.
                    waittime = cb.TimeToRunAt - DateTime.Now.ToFileTime() / TICKS_IN_MILLISEC;
                    if (waittime < 0)
                    {
                        waittime = 0;
                    }
                }
            }
            finally
            {
                m_timedCallbackListLock.ReleaseReaderLock();
            }

            // A timer more than about 24.8 days ahead would not fit an int; the loop wakes before.
            return (int)Math.Min(waittime, int.MaxValue);
        }
        
        protected int NextTimeout()
        {
            return NextScheduledNotification();
        }
       
        /// <summary>
        /// Called by Loop() to call InnerLoop() until time to quit
        /// </summary>
        protected void OuterLoop()
        {
            while (m_continueLooping)
            {
                InnerLoop(false);                
            }
        }
        
        /// <summary>
        /// Performs on iteration in the event loop, and checks whether there are
        /// any schedule tasks or timeouts pending.
        /// </summary>
        /// <param name="isCompleting_">True if the loop is currently blocking waiting for a channel to complete its I/O task..</param>
        protected void InnerLoop(bool isCompleting_)
        {
            // We call the pre-channel processing function in each of the context objects
            //   We do that because
            //       a) transmission might not be complete after a SendBegin, and/or
            //       b) there might be message framing context data that are beyond
            //          what the socket is signalling that we can receive (try CRLF
            //          delimeted messages when they arrive split in pieces).
            DoPreChannelProcessingWork(isCompleting_);
        
            // Test every single registered socket for readability or timeout.
            // If it is readable, deserialize as necessary, and call callback if a message was deserialized.
            // If it timed out, signal timeout.            
            MultiplexAndDispatch(isCompleting_);

            DoPostChannelProcessingWork(isCompleting_);
                
            // Timers run after the queued invokes of the same iteration.
            ProcessTimedCallbacks();
        }
        
        // First pre-channel processing work.
        protected void DoPreChannelProcessingWork(bool isCompleting_)
        {
        }
        
        // Then see if anyone has sent anything, or got disconnected
        protected void MultiplexAndDispatch(bool isCompleting_)
        {
            // While completing synchronously the wait already happened, so poll with 0. Otherwise
            // sleep until the next timer is due or the throttle is set.
            m_throttle.WaitOne(isCompleting_ ? 0 : NextTimeout(), true);

            // don't have to lock this, as it is synchronized
            while (0 != m_invokeQueue.Count)
            {
                // Exceptions from queued callbacks are swallowed, so one failing item neither
                // stops the loop nor strands the items behind it.
                try
                {
                    ((IIxraVoExecute)m_invokeQueue.Dequeue()).Execute();
                }
                catch (Exception)
                {
                }
            }           
        }
            
        // Only then do we want to do the post-channel processing.
        // If we did any of it prior to the multiplexing, we wouldn't be
        // able to block on the multiplexing until we had done anything
        // we might have to do now.
        protected void DoPostChannelProcessingWork(bool isCompleting_)
        {
        }

        protected void ProcessTimedCallbacks()
        {
            var worklist = m_callbackWorklist;

            // Second operation is to check if there are any timers that have timed out
            // and that needs servicing.
            m_timedCallbackListLock.AcquireWriterLock(-1);
            try
            {
                // Collect all timers which are due in the past worklist
                var now = DateTime.Now.ToFileTime() / TICKS_IN_MILLISEC;
                // The list is sorted, so the scan stops at the first entry not yet due. The test
                // is strict, so an entry due exactly now waits for a later pass.
                while (0 != m_timedCallbackList.Count && ((TimedCallback)m_timedCallbackList[0]).TimeToRunAt < now)
                {
                    worklist.Add(m_timedCallbackList[0]);
                    m_timedCallbackList.RemoveAt(0);
                }
            }
            finally
            {
                m_timedCallbackListLock.ReleaseWriterLock();
            }

            // then process those timers
            ProcessTimedCallbacks(worklist);
        }
        
        protected void ProcessTimedCallbacks(ArrayList workList_)
        {
            // We cache the clock here, and we're not going to process timers that were registered from the callbacks. But
            // we won't do it anyway, since they'll be for the temporal position in the future. Since we haven't calculated
            // next timeout yet, the callback functions won't run amok of a polling loop either..
            TimedCallback cb;
            var now = DateTime.Now.ToFileTime() / TICKS_IN_MILLISEC;

            while (0 != workList_.Count)
            {
                // Allow the callback to unregister itself.
                cb = (TimedCallback)workList_[0];
                // Removed before Process runs, so the callback may cancel or register timers
                // without disturbing this list.
                workList_.RemoveAt(0);

                // A repeating entry is reinserted at its advanced time. If it ran late, that time
                // can still be in the past, and it fires again on each pass until it catches up.
                // Example: period 100, due 1000, run at 1350. It then runs for 1100, 1200 and 1300
                // on the following passes, and next waits for 1400.
                if (cb.Process())
                {
                    AddTimeout(cb);
                }
            }
        }

        protected object AddTimeout(long timeToRunAt_, long period_, IxraVoTimerDelegate cb_, string tag_)
        {
            // The TimedCallback itself is the handle given to callers for SetCallbackTag and
            // CancelCallback.
            var cb = new TimedCallback(this, timeToRunAt_, period_, cb_, tag_);

            AddTimeout(cb);

            return cb;
        }
        
        protected void AddTimeout(TimedCallback cb_)
        {
            m_timedCallbackListLock.AcquireWriterLock(-1);
            try
            {
                // Insert it according to its TimeToRunAt
                var count = m_timedCallbackList.Count;

                var i = 0;
                // Linear scan for the first entry due strictly later. Entries with equal times
                // therefore keep their registration order.
                for (; i < count; i++)
                {
                    // Using CompareTo() rather than just < makes <
                    // consistent with >, == and != by applying intransitive
                    // numerical comparison rather than just imitating C++.
                    if (cb_.CompareTo(m_timedCallbackList[i]) < 0)
                    {
                        break;
                    }
                }

                m_timedCallbackList.Insert(i, cb_);

                // Wakeup the thread - it might be sleeping waiting for
                // either a message on any of the registered channels, or
                // a timeout... If the new entry has a timeout that is
                // sooner than the current, it is necessary to wakeup the
                // thread to enable it to wakeup for a changed max sleep time...
                WakeupIfNotInLoop();
            }
            finally
            {
                m_timedCallbackListLock.ReleaseWriterLock();
            }
        }
 
        /// <summary>
        /// One registration. Times are milliseconds since the file-time epoch, and period 0 means
        /// one-shot. Its own monitor guards its fields against calls from other threads.
        /// </summary>
        protected class TimedCallback : IComparable 
        {
            protected long m_period;
            protected long m_timeToRunAt;
            protected IxraVoTimerDelegate m_cb;
            protected IxraVoTimerEventArgs m_tag;
            protected bool m_cancelled;
            protected IxraVoLoopDefaultImpl m_parent;
            
            public TimedCallback(IxraVoLoopDefaultImpl parent_, long timeToRunAt_, long period_, IxraVoTimerDelegate cb_, string tag_)
            {
                m_cb = cb_;
                m_period = period_;
                m_timeToRunAt = timeToRunAt_;
                m_parent = parent_;
                // The tag is wrapped once, and the same event-args object is passed on every run
                // until Tag is set again.
                m_tag = new IxraVoTimerEventArgs(new IxraVoID(tag_));
                m_cancelled = false;
            }
            
            public string Tag
            {
                set
                {
                    lock(this)
                    {
                        m_tag = new IxraVoTimerEventArgs(new IxraVoID(value));
                    }
                }
            }
            
            public long TimeToRunAt
            {
                get
                {
                    lock(this)
                    {
                        return m_timeToRunAt;
                    }
                }
                
                set
                {
                    lock(this)
                    {
                        m_timeToRunAt = value;
                    }
                }
            }
            
            public void Cancel()
            {
                lock(this)
                {
                    // Only a flag. The entry stays in the list, still counting toward the loop's
                    // next wake time, until it comes due and Process drops it.
                    m_cancelled = true;
                }
            }
            
            public int CompareTo(object o_)
            {       
                lock(this)
                {
                    return m_timeToRunAt.CompareTo(((TimedCallback)o_).m_timeToRunAt);
                }
            }

            /// <summary>
            /// Returns true only when the entry must go back into the list. The callback runs while
            /// this entry's monitor is held, so a Cancel from another thread waits until it
            /// returns. A Cancel from inside a repeating callback takes effect at the next due
            /// time, because the entry is still reinserted.
            /// </summary>
            public bool Process()
            {
                lock(this)
                {
                    // Call the callback, or remove if cancelled.
                    if (m_cancelled)
                    {
                        return false;
                    }
                    else if (0 == m_period)
                    {
                        // Retired before the call, so a one-shot never runs twice.
                        m_cancelled = true; // retire it
                        m_cb(this, m_tag);
                        return false;
                    }
                    else
                    {
                        // Advanced from the previous due time, not from now, so late processing
                        // does not shift the schedule.
                        m_timeToRunAt += m_period;
                        m_cb(this, m_tag);
                        return true;
                    }
                }
            }
        }
    }
}
