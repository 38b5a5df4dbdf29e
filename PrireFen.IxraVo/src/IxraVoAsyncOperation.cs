/*
 * Tracks one asynchronous operation as an IAsyncResult, using a small state machine shared by the
 * worker that does the job and the caller who ends it. The worker calls OperationDoneNotifyUser
 * once and the caller calls EndOperation or TryToEndOperation once, in either order. The order
 * decides the final state, and any other sequence throws InvalidStateChangeException. State
 * changes and the lazy wait handle are guarded by locking on the instance. A failure passes from
 * worker to caller when the worker sets Exception before the done notice; End then rethrows it.
 */
using System;
using System.Threading;

namespace PrireFen.IxraVo
{
    public class IxraVoAsyncOperation : IAsyncResult
    {
        protected object m_asyncState;
        protected AsyncCallback m_userCallback;
        protected EState m_state;
        /// <summary>
        /// Created only on demand by AsyncWaitHandle, so it stays null when nobody asks for it.
        /// </summary>
        protected ManualResetEvent m_waitHandle;
        /// <summary>
        /// Rethrown, then cleared, by HandleOutputException at the end of either End method.
        /// </summary>
        protected Exception m_outputException = null;
        /// <summary>
        /// Decides in OperationDoneNotifyUser whether the callback is dispatched or run inline, and
        /// carries out the blocking part of both End methods.
        /// </summary>
        protected IIxraVoLoop m_invoker;

        #region Nested classes
        /// <summary>
        /// Thrown for any transition the state machine does not allow, such as a second done notice
        /// or a second End call.
        /// </summary>
        public class InvalidStateChangeException : Exception
        {
            public InvalidStateChangeException(string str_) : base(str_)
            {
            }
        }
        #endregion

        public IxraVoAsyncOperation(IIxraVoLoop invoker_, AsyncCallback userCallback_, object state_)
        {
            m_invoker = invoker_;
            m_userCallback = userCallback_;
            m_asyncState = state_;
            m_state = EState.START;
            // The state was just set to START, so Reset passes its check and clears the wait
            // handle.
            Reset();
        }

        /// <summary>
        /// Uses IxraVoLoopPoolImpl.Instance() as the invoker.
        /// </summary>
        public IxraVoAsyncOperation(AsyncCallback userCallback_, object state_) : this(IxraVoLoopPoolImpl.Instance(), userCallback_, state_)
        {
        }

        /// <summary>
        /// Valid paths are START to OPERATION_DONE to OPERATION_DONE_AND_ENDED when the work
        /// finishes first, and START to END_CALLED to END_CALLED_DONE when End comes first.
        /// </summary>
        protected enum EState
        {
            START,
            OPERATION_DONE, //OperationDone called
            END_CALLED,  //user just called EndX
            OPERATION_DONE_AND_ENDED, // EndX was called after operation completed
            END_CALLED_DONE	// OperationDone called after End called 
        }
		
        /// <summary>
        /// Allowed only from START or from a state where both the done notice and End have
        /// happened; from OPERATION_DONE or END_CALLED one party is still due to act, so it throws.
        /// </summary>
        protected void Reset()
        {
			if (m_state == EState.OPERATION_DONE_AND_ENDED ||
				m_state == EState.START ||
				m_state == EState.END_CALLED_DONE)
			{
                m_state = EState.START;
                m_waitHandle = null;
			}
			else
			{
				throw new InvalidStateChangeException("Cannot move to start state mid-operation");
			}           
        }

        //Will be called by the logic which manages the IO
        public void OperationDoneNotifyUser()
        {
			lock(this)
			{
				if (m_state == EState.START)
					m_state = EState.OPERATION_DONE;
				else if (m_state == EState.END_CALLED)
					m_state = EState.END_CALLED_DONE;
				else 
					throw new InvalidStateChangeException("Invalid repeat call to AsyncOperationCompleted");
			}

            // A thread that already holds the handle wakes here; a handle created after the state
            // change above starts out signaled instead.
            if (m_waitHandle != null)
            {
                	m_waitHandle.Set();
            }

            if (m_userCallback != null)
            {
				// When the invoker reports InvokeRequired, the callback goes through
				// DispatchCallback; otherwise it runs on this thread before the method returns.
				if (m_invoker.InvokeRequired)
					m_invoker.DispatchCallback(m_userCallback, this);
				else                    
					m_userCallback(this);
            }
        }
	
        //Will be called by user
        public void EndOperation()
        {
            // The End transition is claimed first, so a second End call fails before it can block.
            SetEndState();

            //Must block here until processing is completed.

            //If no wait handle was created than no thread is waiting
            //If it was created than a thread is either waiting or will check the state
            //And see that no wait is necessary
			m_invoker.CompleteAsyncOperationSynchronously(this);

            HandleOutputException();
        }

        /// <summary>
        /// Moves START to END_CALLED or OPERATION_DONE to OPERATION_DONE_AND_ENDED; any other state
        /// means End was already called.
        /// </summary>
        protected void SetEndState()
        {
			lock(this)
			{
				if (m_state == EState.START)
					m_state = EState.END_CALLED;
				else if (m_state == EState.OPERATION_DONE)
					m_state = EState.OPERATION_DONE_AND_ENDED;
				else
					throw new InvalidStateChangeException("User called end twice");
			}
        }

        protected void HandleOutputException()
        {
            if (m_outputException != null)
            {
                //Let stack trace reset
                Exception e = m_outputException;
                // Clearing the field before throwing means a later call sees no error.
                m_outputException = null;
                throw e;
            }
        }

        //This method will block
		public void TryToEndOperation( int timeoutMillis_)
		{
			// This check runs before SetEndState, so the error leaves the state unchanged and
			// EndOperation can still be used.
			if (m_userCallback != null)
				throw new System.InvalidOperationException("TryToEndOperation cannot be used when an AsyncCallback was given when starting the operation");

            SetEndState();

            m_invoker.CompleteAsyncOperationSynchronously(this, timeoutMillis_);

            HandleOutputException();
		}

        #region IAsyncResult Members

        /// <summary>
        /// The worker records a failure here, and must do so before OperationDoneNotifyUser for End
        /// to rethrow it.
        /// </summary>
        public Exception Exception
        {
            set
            {
                m_outputException = value;
            }
            get
            {
                return m_outputException;
            }
        }

        public object AsyncState
        {
            get
            {
                return m_asyncState;
            }
        }

        /// <summary>
        /// If the done notice already came, the event is created signaled, so a late waiter returns
        /// at once; for example, in OPERATION_DONE the first call returns an already-set event.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this)
                {
                    if (m_waitHandle == null)
                    {
						if (EState.OPERATION_DONE == m_state ||
							EState.END_CALLED_DONE == m_state ||
							EState.OPERATION_DONE_AND_ENDED == m_state)
							m_waitHandle = new ManualResetEvent(true);
						else
							m_waitHandle = new ManualResetEvent(false);								                        
                    }
                    return m_waitHandle;
                }
            }
        }

        /// <summary>
        /// True only in END_CALLED_DONE, that is, when End was called before the done notice
        /// arrived.
        /// </summary>
        public bool CompletedSynchronously
        {
            get
            {
                lock (this)
                {
                    return (m_state == EState.END_CALLED_DONE);
                }
            }
        }


        /// <summary>
        /// True in every state reached after the done notice, whether or not End was called.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                lock (this)
                {
                    return (EState.END_CALLED_DONE == m_state ||
                            EState.OPERATION_DONE == m_state ||
                            EState.OPERATION_DONE_AND_ENDED == m_state);
                }
            }
        }

        public AsyncCallback Callback
        {
            get
            {
                return m_userCallback;
            }
        }
        #endregion
    }
}
