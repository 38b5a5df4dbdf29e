using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// An error of the server, such as a failed accept, with the exception that caused it.
	/// </summary>
	public class IxraVoServerErrorEventArgs : IxraVoEventArgs
	{
		protected Exception m_exception;

		public IxraVoServerErrorEventArgs(IxraVoID id_, Exception exception_) : base(id_)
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
