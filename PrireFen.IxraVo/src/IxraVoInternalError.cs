namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoInternalError.
	/// </summary>
	public class IxraVoInternalError : IxraVoException
	{
		/// <summary>
		/// Passes null as the first base argument and only the message.
		/// </summary>
		public IxraVoInternalError(string message_) : base(null, message_)
		{
		}
	}
}
