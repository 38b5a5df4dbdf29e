namespace PrireFen.IxraVo
{
	/// <summary>
	/// Hands the byte stream below it to the layers above.
	/// </summary>
	public interface IIxraVoIOStreamProvider
	{
		IxraVoAbstractStream Stream { get; }
	}
}
