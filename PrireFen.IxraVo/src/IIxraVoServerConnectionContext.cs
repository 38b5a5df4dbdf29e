namespace PrireFen.IxraVo
{
	/// <summary>
	/// What a server keeps per accepted connection.
	/// </summary>
	public interface IIxraVoServerConnectionContext
	{
		IIxraVoConnectable2 Connectable { get; }
		IxraVoID ID { get; }
		void EnableReading();
	}
}
