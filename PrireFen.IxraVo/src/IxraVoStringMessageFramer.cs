namespace PrireFen.IxraVo
{
    /// <summary>
    /// Frames a string message: a 4-byte big-endian length prefix and no suffix, the form that
    /// IxraVoStringProtocol reads back.
    /// </summary>
    public class IxraVoStringMessageFramer : IIxraVoMessageFramer
    {
        public IxraVoStringMessageFramer()
        {
        }

        public bool SupportsWriteList
        {
            get
            {
                return true;
            }
        }

        public void PrepareForSend(ref IxraVoBoundedBuffer content_,
            out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_)
        {
            // The content is left untouched; the prefix carries its length.
            prefix_ = new IxraVoBoundedBuffer(IxraVoStringProtocol.AsBytes(content_.UnProcessedBytesSize));
            suffix_ = IxraVoBoundedBuffer.VOID_BUFFER;
        }

        public void PrepareForSend(ref IxraVoBoundedBuffer[] contentList_, int numBuffers_, ref int msgSizeHint_,
            out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_)
        {
            // The prefix must hold the exact length, so the hint is always recomputed from the
            // unprocessed bytes of the buffers.
            msgSizeHint_ = 0;
            for (int i = 0; i < numBuffers_; ++i)
            {
                msgSizeHint_ += contentList_[i].UnProcessedBytesSize;
            }
            prefix_ = new IxraVoBoundedBuffer(IxraVoStringProtocol.AsBytes(msgSizeHint_));
            suffix_ = IxraVoBoundedBuffer.VOID_BUFFER;
        }
    }
}
