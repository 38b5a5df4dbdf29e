/*
 * Frames outgoing content for one buffer or a list; content is passed by ref so the framer may
 * replace it, and prefix and suffix are out.
 */
namespace PrireFen.IxraVo
{
	public interface IIxraVoMessageFramer
	{
		bool SupportsWriteList { get; }
		void PrepareForSend(ref IxraVoBoundedBuffer content_, out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_);
		void PrepareForSend(ref IxraVoBoundedBuffer[] contentList_, int numBuffers_, ref int msgSizeHint_, out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_);
	}
}
