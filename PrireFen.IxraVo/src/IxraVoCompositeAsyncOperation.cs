using System;
using System.Threading;

namespace PrireFen.IxraVo{
    
    /// <summary>
    /// Wraps the IAsyncResult interface for composite asynchronous operation.
    /// </summary>
    public class IxraVoCompositeAsyncOperation : IAsyncResult
    {

        /// <summary>
        /// Leaves m_impl null. Every member dereferences it, so it must be assigned before use.
        /// </summary>
        public IxraVoCompositeAsyncOperation()
        {
        }

        /// <summary>
        /// All state and completion handling are delegated to the wrapped IxraVoAsyncOperation.
        /// </summary>
        public IxraVoCompositeAsyncOperation(IIxraVoLoop invoker_, AsyncCallback userCallback_, Object state_) 
        {
            m_impl = new IxraVoAsyncOperation(invoker_, userCallback_, state_);
        }

        public void EndOperation()
        {
            m_impl.EndOperation();
        }
        
        public void TryToEndOperation(int timeoutMillis_)
        {
            m_impl.TryToEndOperation(timeoutMillis_);
        }

        public Object AsyncState => m_impl.AsyncState;

        public WaitHandle AsyncWaitHandle => m_impl.AsyncWaitHandle;

        public bool CompletedSynchronously => m_impl.CompletedSynchronously;

        public bool IsCompleted => m_impl.IsCompleted;

        protected IxraVoAsyncOperation m_impl;
    }
}
