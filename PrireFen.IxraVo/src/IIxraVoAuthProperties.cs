namespace PrireFen.IxraVo
{
	/// <summary>
	/// Settings of an authentication mechanism.
	/// </summary>
	public interface IIxraVoAuthProperties
	{
	}
}
