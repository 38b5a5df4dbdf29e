namespace PrireFen.IxraVo
{
	/// <summary>
	/// A proxy plug-in of a connection; the layer connections take is IxraVoAbstractProxy.
	/// </summary>
	public interface IIxraVoProxy
	{
	}
}
