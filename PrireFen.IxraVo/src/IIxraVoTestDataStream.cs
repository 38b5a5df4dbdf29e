/*
 * A test data stream and a playback handler initialised with one; both retrieve methods write into
 * a buffer the caller supplies, and the state enum's default value 0 is INCOMING_DATA.
 */
namespace PrireFen.IxraVo
{
	public enum IxraVoTestDataStateEnum
	{
		INCOMING_DATA, OUTGOING_DATA, CLOSED
	}

	public interface IIxraVoTestDataStream
	{
		IxraVoTestDataStateEnum TestDataState { get; }
		void SendDataToTest(IxraVoBuffer dataToTest_);
		void RetreiveTestDataFromEndPointToTest(IxraVoBuffer putDataInHere_);
		void RetreiveTestDataFromTestToEndPoint(IxraVoBuffer putDataInHere_);
	}

	public interface IIxraVoPlaybackHandler
	{
		void Init(IIxraVoTestDataStream testStream_);
		void DataFromTestToRemoteEndPoint(IxraVoBuffer testData_);
	}
}
