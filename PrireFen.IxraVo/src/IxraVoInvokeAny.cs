/*
 * Runs a stored delegate late-bound with a stored argument array whenever Execute is called,
 * returning the delegate's result.
 */
using System;


namespace PrireFen.IxraVo
{
	public class IxraVoInvokeAny : IIxraVoExecute
	{
		
		protected Delegate m_cb;
		
		protected Object[] m_params;
		
		public IxraVoInvokeAny(Delegate cb_, Object[] params_)
		{
			m_cb = cb_;
			m_params = params_;
		}
		
		public Object Execute()
		{
			try
			{
				return m_cb.DynamicInvoke(m_params);
			}
			catch(System.Reflection.TargetInvocationException ex)
			{
				// Callers receive the delegate's own exception rather than the reflection wrapper.
				throw ex.InnerException;
			}
		}
		
	}	
	
}
