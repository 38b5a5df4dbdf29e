using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Raised when a connect attempt fails; the cause is the inner exception.
	/// </summary>
	public class IxraVoConnectionException : IxraVoException
	{
		public IxraVoConnectionException(IxraVoID id_, string message_, Exception inner_)
			: base(id_, message_, inner_)
		{
		}
	}
}
