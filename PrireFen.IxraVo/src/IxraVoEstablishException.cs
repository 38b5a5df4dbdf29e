namespace PrireFen.IxraVo
{
	/// <summary>
	/// Raised when an HTTP proxy tunnel cannot be set up; it carries no IxraVoID.
	/// </summary>
	public class IxraVoEstablishException : IxraVoException
	{
		public IxraVoEstablishException(string message_)
			: base(null, message_)
		{
		}
	}

}
