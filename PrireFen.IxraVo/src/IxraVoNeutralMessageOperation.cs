using System;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// A neutral message operation -- tied to the message framing of the
    /// network but not the physical I/O Stream receipt.  It is assumed that
    /// once an asynchronous send or receive is started on a message, its
    /// contents cannot be modified until the operation is complete.
    /// Neutral Message Operations are used by the Network layer to expose
    /// a network's built in message framing to alternate stream implementations.
    /// Alternate stream implementations can use this function to determine a
    /// message size is ready (when used in callbacks).   This can enable
    /// eager reconstruction with less copying than the standard 'read the
    /// size and read the message' primitive approach.
    /// </summary>
    public class IxraVoNeutralMessageOperation : IxraVoAsyncOperation
    {
        #region Members
        /// <summary>
        /// The message with which the operation was created.  The application
        /// which created the message needs to refrain from touching the message
        /// buffers.  The network thread is using the buffers on the behalf of 
        /// the application, until the operation is complete or aborted.
        /// </summary>
        protected internal IIxraVoMessage m_message;

        /// <summary>
        /// On a receive, this is the message Size for this Receive Operation.
        /// On a send this is the total message size that the app would like to
        /// avoid heap fragmentation.
        /// </summary>
        protected internal int m_numBytes;

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new neutral Operation given a callback/state pair.  Any client of
        /// the library can create a neutral message (send or receive) and have it
        /// processed asynchronously.
        /// </summary>
        /// <param name="message_">The neutral message allocated by the user.</param>
        /// <param name="cb_">The user's callback</param>
        /// <param name="state_">The user's state</param>
        public IxraVoNeutralMessageOperation(IIxraVoMessage message_,
            AsyncCallback cb_, object state_) : base(cb_, state_)
        {
            m_message = message_;
        }

        /// <summary>
        /// Creates a new neutral Operation given a callback/state pair.  Any client of
        /// the library can create a neutral message (send or receive) and have it
        /// processed asynchronously. We also save the message size since
        /// returning a byte[] for a Receive involves a transformation.
        /// </summary>
        /// <param name="message_">The neutral message allocated by the user.</param>
        /// <param name="cb_">The user's callback</param>
        /// <param name="state_">The user's state</param>
        /// <param name="numBytes_">The number of bytes of the message</param>
        public IxraVoNeutralMessageOperation(IIxraVoMessage message_,
            AsyncCallback cb_, object state_, int numBytes_) : base(cb_, state_)
        {
            // Only this constructor sets the size; the other leaves it at 0.
            m_numBytes = numBytes_;
            m_message = message_;
        }
        #endregion

        #region Accessors

        public IIxraVoMessage Message
        {
            get
            {
                return m_message;
            }
        }
        /// <summary>
        /// Size of the message in bytes.  On a receive, the received message may
        /// be less than the size passed in to the receive buffer, so we need this
        /// size to prevent confusion on the layer above.
        /// </summary>
        public int NumBytes
        {
            get
            {
                return m_numBytes;
            }
        }

        #endregion
    }

    /// <summary>
    /// Sends the content as is, with no framing bytes before or after it.
    /// </summary>
    public class IxraVoByteMessageFramer : IIxraVoMessageFramer
    {
        public IxraVoByteMessageFramer()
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
            // The content is left untouched.
            prefix_ = IxraVoBoundedBuffer.VOID_BUFFER;
            suffix_ = IxraVoBoundedBuffer.VOID_BUFFER;
        }

        public void PrepareForSend(ref IxraVoBoundedBuffer[] contentList_,int numBuffers_, ref int msgSizeHint_,
            out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_)
        {
            prefix_ = IxraVoBoundedBuffer.VOID_BUFFER;
            suffix_ = IxraVoBoundedBuffer.VOID_BUFFER;

            // A positive hint from the caller is kept; otherwise it becomes the sum of the
            // unprocessed bytes in the first numBuffers_ buffers. For example, buffers of 10 and
            // 20 bytes give 30.
            if (msgSizeHint_ <= 0)
            {
                // For any hint <= 0, just use the unprocessedbytes sizes as the hint
                msgSizeHint_ = 0;
                for (int i = 0; i < numBuffers_; ++i)
                {
                    msgSizeHint_ += contentList_[i].UnProcessedBytesSize;
                }
            }
        }
    }
}
