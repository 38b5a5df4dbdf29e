using System;

namespace PrireFen.IxraVo {

	/// <summary>
	/// This exception is used by the InvocationLayer to mark exceptions caused by
	/// an exception thrown in a IxraVo listener.
	/// </summary>
	public class IxraVoInvocationException : IxraVoException {
		/// <summary>
		/// Has no ID and no message of its own. The listener's exception is kept as the inner
		/// exception.
		/// </summary>
		public IxraVoInvocationException(Exception inner_)
			: base(null, null, inner_) {
		}

	}

}
