namespace PrireFen.IxraVo
{
	/// <summary>
	/// Encryption handshake plug-in of the older IxraVoAbstractConnection.
	/// </summary>
	public interface IIxraVoEncryptionEstablisher
	{
	}
}
