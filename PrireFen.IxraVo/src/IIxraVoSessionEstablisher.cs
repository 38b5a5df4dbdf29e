namespace PrireFen.IxraVo
{
	/// <summary>
	/// Session handshake plug-in of the older IxraVoAbstractConnection.
	/// </summary>
	public interface IIxraVoSessionEstablisher
	{
	}
}
