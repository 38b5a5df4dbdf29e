namespace PrireFen.IxraVo
{
	/// <summary>
	/// One resolved end point of an address.
	/// </summary>
	public interface IIxraVoEndPoint
	{
		/// <summary>
		/// The address the end point was resolved from.
		/// </summary>
		IxraVoInetAddress Address { get; }
	}
}
