namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoInvokeObject.
	/// </summary>
	public class IxraVoInvokeObject : IIxraVoExecute
	{
		// Private Members

		protected IxraVoVoidObjectDelegate
			m_cb;
		protected object
			m_state;

		// Construction

		public IxraVoInvokeObject(IxraVoVoidObjectDelegate cb_, object state_)
		{
			m_cb = cb_;
			m_state = state_;
		}

		// IIxraVoExecute interface

		public object Execute()
		{
			// The delegate is called with the stored state; it must not be null.
			m_cb(m_state);
			return null;
		}

		// object overrides

		public override int GetHashCode()
		{
			// Hash follows the delegate only, so two instances with the same callback but
			// different state hash alike.
			return m_cb.GetHashCode();
		}
	}
}
