using System;
using System.Threading;

namespace PrireFen.IxraVo{
    
    /// <summary>
    /// Extends a byte buffer with I/O completion contextual information
    /// additionally to the original bytes.
    /// </summary>
    internal class IxraVoBytesAsyncOperation : IxraVoDummyAsyncOperation, IDisposable
    {
        /// <summary>
        /// The operation reads into or writes from length_ bytes of bytes_ starting at start_.
        /// </summary>
        public IxraVoBytesAsyncOperation(byte[] bytes_, int start_, int length_, IIxraVoLoop loop_, AsyncCallback cb_, object state_)
            : base(loop_, cb_, state_)
        {
            m_bytes = bytes_;
            m_start = start_;
            m_length = length_;
        }

        public int Result
        {
            get
            {
                return m_result;
            }

            set { m_result = value; }
        }

        public byte[] Bytes => m_bytes;

        public int Start => m_start;

        public int Length => m_length;

        public bool Cancelled => m_cancelled;

        /// <summary>
        /// Only records completion and does not signal AsyncWaitHandle. TryToComplete reads this
        /// flag under this object's monitor, so setting it while holding AcquireLock keeps it from
        /// interleaving with the cancel check.
        /// </summary>
        public void SignalDone()
        {
            m_isDone = true;
        }

        public bool TryToComplete(int timeOutMillis_)
        {
            // The timeout has be handled with some care. There is at race between when the
            // callback from the channel runs and the user calls to EndSendFromAsync. If there is
            // timedout detected in this function while the callback comes it, it will be none the wiser.
            // If the completion comes before we have detected timeout, we wait for the
            // signalled handle and report success; otherwise the operation is cancelled.
            if (AsyncWaitHandle.WaitOne(timeOutMillis_, true))
            {
                return true;
            }

            // Under the monitor, if completion has not been recorded yet, the operation is marked
            // cancelled before the completer can record it.
            lock (this)
            {
                if (!m_isDone)
                {
                    m_cancelled = true;
                    return false;
                }
            }

            // Completion was recorded but the handle may not be signalled yet, so wait for it
            // without a timeout.
            AsyncWaitHandle.WaitOne();
            return true;
        }

        public void InvokeCallbacks()
        {
            Execute();
        }

        /// <summary>
        /// Returns this so it can be written as using (op.AcquireLock()) { ... }, with Dispose
        /// releasing the monitor. Dispose on a thread that does not hold the monitor throws.
        /// </summary>
        public IxraVoBytesAsyncOperation AcquireLock()
        {
            Monitor.Enter(this);
            return this;
        }
        
        public void ReleaseLock()
        {
            Monitor.Exit(this);
        }
        
        public void Dispose()
        {
            ReleaseLock();
        }

        protected byte[] m_bytes;
        protected int m_start;
        protected int m_length;
        protected int m_result;
        protected bool m_cancelled;
        protected bool m_isDone;
    }
}
