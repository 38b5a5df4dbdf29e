namespace PrireFen.IxraVo
{
	/// <summary>
	/// A layer that is told which end point to use.
	/// </summary>
	public interface IIxraVoEndPointSetup
	{
		IIxraVoEndPoint EndPoint { get; set; }
	}
}
