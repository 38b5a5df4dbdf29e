using System;
using PrireFen.Tools.Exceptions;

namespace PrireFen.Tools.Xml
{
	/// <summary>
	/// Exception class for Marshalling.
	/// </summary>
	public class MarshallingException : InfraException
	{
		/// <summary>
		/// Carries only a message; callers that wrap other errors pass text rather than the inner
		/// exception.
		/// </summary>
		public MarshallingException(string reason_) : base(reason_)
		{
		}
	}
}
