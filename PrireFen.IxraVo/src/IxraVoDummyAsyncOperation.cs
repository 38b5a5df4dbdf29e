/*
 * Signals the completion of an inner async operation without doing any real work. Execute starts a
 * static delegate through BeginInvoke on a thread-pool thread, and that delegate calls
 * OperationDoneNotifyUser on the inner operation. The inner operation was built with
 * DoneInternalOperationCallback as its callback, which hands this wrapper, not the inner result,
 * to the user's callback.
 */
using System;

namespace PrireFen.IxraVo
{

    public class IxraVoDummyAsyncOperation : IxraVoCompositeAsyncOperation {

        protected AsyncCallback m_userCallback;

        protected delegate void DummyDelegate(IxraVoAsyncOperation op_);

        protected static DummyDelegate m_dummyDelegate = new DummyDelegate(DummyCallback);
        protected static AsyncCallback m_doneDummyCallback = new AsyncCallback(DoneDummyCallback);

        public IxraVoDummyAsyncOperation(AsyncCallback cb_, object state_) : this(IxraVoLoopPoolImpl.Instance(), cb_, state_) { }

        public IxraVoDummyAsyncOperation(IIxraVoLoop loop_, AsyncCallback cb_, object state_) {

            m_impl = new IxraVoAsyncOperation(loop_, 
                new AsyncCallback(DoneInternalOperationCallback),
                state_
            );
            m_userCallback = cb_;
        }


        public void Execute() {
            m_dummyDelegate.BeginInvoke(m_impl, m_doneDummyCallback, null);
        }

        public Exception Exception { get { return m_impl.Exception; } set { m_impl.Exception = value; } }

        protected void DoneInternalOperationCallback(IAsyncResult res_) {
            
            if (m_userCallback != null)
                m_userCallback(this);
        }

        protected static void DummyCallback(IxraVoAsyncOperation op_) {

            op_.OperationDoneNotifyUser();
        }

        /// <summary>
        /// EndInvoke completes each BeginInvoke started by Execute and rethrows any exception that
        /// DummyCallback raised.
        /// </summary>
        protected static void DoneDummyCallback(IAsyncResult res_) {

            m_dummyDelegate.EndInvoke(res_);
        }
        

    }
}
