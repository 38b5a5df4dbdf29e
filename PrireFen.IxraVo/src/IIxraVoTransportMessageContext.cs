namespace PrireFen.IxraVo
{
	/// <summary>
	/// Transport details that travel with a message, such as the HTTP request or response it came
	/// in.
	/// </summary>
	public interface IIxraVoTransportMessageContext
	{
	}
}
