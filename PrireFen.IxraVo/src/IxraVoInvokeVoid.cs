using System;
namespace PrireFen.IxraVo {
    /// <summary>
    /// Adapts a parameterless delegate to IIxraVoExecute; Execute always returns null.
    /// </summary>
    public class IxraVoInvokeVoid : IIxraVoExecute {
        protected IxraVoVoidVoidDelegate m_cb;

        public IxraVoInvokeVoid(IxraVoVoidVoidDelegate cb_) { 
            m_cb = cb_;
        }

        #region IIxraVoExecute Members

        public Object Execute() {
            m_cb();
            return null;
        }

        #endregion
    }
}
