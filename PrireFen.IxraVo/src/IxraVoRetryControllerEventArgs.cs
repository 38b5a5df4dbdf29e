/*
 * Event data that carries a single retry-controller state. The state is fixed when the args are
 * constructed and can only be read afterwards.
 */
using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoRetryControllerEventArgs.
	/// </summary>
	public class IxraVoRetryControllerEventArgs : EventArgs
	{
		// Members

		protected IxraVoRetryControllerStateEnum
			m_state;

		// Construction

		public IxraVoRetryControllerEventArgs(IxraVoRetryControllerStateEnum state_)
		{
			m_state = state_;
		}

		// Properties

		public IxraVoRetryControllerStateEnum State
		{
			get
			{
				return m_state;
			}
		}
	}
}
