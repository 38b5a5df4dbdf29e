using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Adapts an async completion callback and its result to IIxraVoExecute; Execute returns null.
	/// </summary>
	public class IxraVoInvokeAsync : IIxraVoExecute
	{
		protected AsyncCallback m_cb;
		protected IAsyncResult m_res;

		public IxraVoInvokeAsync(AsyncCallback cb_, IAsyncResult res_)
		{
			m_cb = cb_;
			m_res = res_;
		}

		public object Execute()
		{
			m_cb(m_res);
			return null;
		}
	}
}
