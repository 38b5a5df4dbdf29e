namespace PrireFen.IxraVo
{
	/// <summary>
	/// Marks a socket the library can run over.
	/// </summary>
	public interface IIxraVoSocket
	{
	}
}
