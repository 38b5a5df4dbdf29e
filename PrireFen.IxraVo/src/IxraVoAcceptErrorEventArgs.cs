/*
 * Carries the exception from a failed accept, with the inherited ID, to handlers that report it as
 * a server error.
 */
using System;

namespace PrireFen.IxraVo
{
	public class IxraVoAcceptErrorEventArgs : IxraVoEventArgs
	{
		protected Exception m_exception;

		public IxraVoAcceptErrorEventArgs(IxraVoID id_, Exception exception_) : base(id_)
		{
			m_exception = exception_;
		}

		public Exception Exception {
			get {
				return m_exception;
			}
		}
	}
}
