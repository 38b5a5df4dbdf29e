/*
 * start_ is passed by ref so RetrieveData may move the caller's start, and ERROR shares one enum
 * with the chunk positions.
 */
namespace PrireFen.IxraVo
{
	public enum IxraVoChunkTypeEnum
	{
		FIRST, MIDDLE, LAST, ERROR
	};

	public interface IIxraVoUnderlyingByteRetrieval
	{
		byte[] RetrieveData(ref int start_, int length_);
		IxraVoChunkTypeEnum RetrieveNextChunk(out byte[] data_, out int start_, out int length_);
	}
}
