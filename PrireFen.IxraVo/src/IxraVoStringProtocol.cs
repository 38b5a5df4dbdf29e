/*
 * Frames string messages with a four-byte big-endian length prefix. On receipt, ProcessBuffer
 * reads the prefix and waits until the whole payload is buffered. It then adopts or sets the bytes
 * into a message and moves the buffer past both header and payload. For sending, CreateBuffer
 * builds one array with the prefix, while PrepareForSend leaves the content where it is and has
 * the framer supply the prefix and suffix.
 */
using System;

namespace PrireFen.IxraVo
{
    public class IxraVoStringProtocol : IIxraVoProtocol {

        public static readonly int ProtocolHeaderSize = 4;

        protected IxraVoStringMessageFramer m_framer;

        /// <summary>
        /// Writes the most significant byte first; for example, 300 (0x12C) becomes 00 00 01 2C.
        /// </summary>
        protected internal static byte[] AsBytes(int i_) {

            return new byte[] {
                (byte)((i_ & 0xff000000L) >> 24),
                (byte)((i_ & 0x00ff0000L) >> 16),
                (byte)((i_ & 0x0000ff00L) >>  8),
                (byte)((i_ & 0x000000ffL)      )
            };
        }

        /// <summary>
        /// Reads the first four bytes as a big-endian int, so 00 00 01 2C gives 300. The masks are
        /// long, so the OR is done in 64 bits and then cast back. In an unchecked context the cast
        /// keeps the low 32 bits, so a first byte of 0x80 or above gives a negative value.
        /// </summary>
        protected internal static int AsInt(byte[] buffer_) {

            return (int)(
                (((buffer_[0]) << 24) & 0xff000000L) | 
                (((buffer_[1]) << 16) & 0x00ff0000L) | 
                (((buffer_[2]) <<  8) & 0x0000ff00L) | 
                ((buffer_[3]) & 0x000000ffL)
            );
        }

        /// <summary>
        /// Applies the same decoding through the IxraVoBuffer indexer; ProcessBuffer uses this
        /// overload to read the header.
        /// </summary>
        protected internal static int AsInt(IxraVoBuffer buffer_) {

            return (int)(
                (((buffer_[0]) << 24) & 0xff000000L) | 
                (((buffer_[1]) << 16) & 0x00ff0000L) | 
                (((buffer_[2]) <<  8) & 0x0000ff00L) | 
                ((buffer_[3]) & 0x000000ffL)
            );
        }

        public IxraVoStringProtocol() : this(true) {}

        /// <summary>
        /// When true, received payloads go to the message through AdoptBytes; otherwise they go
        /// through SetBytes.
        /// </summary>
        protected bool m_adopt = true;
        public IxraVoStringProtocol(bool adopt_) {

            m_adopt = adopt_;
            m_framer = new IxraVoStringMessageFramer();
        }

        #region IIxraVoInboundProtocol Members

        /// <summary>
        /// Returns true once a full message is buffered and sets byteCount_ to header plus payload.
        /// It returns false with byteCount_ 0 while fewer than four bytes or only part of the
        /// payload are present. For example, a 10-byte buffer whose header says 6 gives true and
        /// 10, and a header saying 8 gives false and 0.
        /// </summary>
        public bool ProcessBuffer(IxraVoBuffer buffer_, IIxraVoMessage message_, out int byteCount_) { // throws IxraVoProtocolException {

            int bufferSize = buffer_.Size;

            if (bufferSize < ProtocolHeaderSize) {
                byteCount_ = 0;
                return false;
            }
            IxraVoStringMessage m = (IxraVoStringMessage)(message_);
            bool processed = false;

            int dataSize = AsInt(buffer_);
            // A zero or negative length, including one produced by a first byte of 0x80 or above,
            // raises a fatal protocol error.
            if (dataSize <= 0) {
                throw new IxraVoProtocolException(
                    "String protocol header indicates an invalid message length [" + dataSize +
                    "]. The number has to be greater than 0",
                    true
                );
            }

            try {
                // Asks for the announced payload length minus the bytes written but not yet read;
                // a header of 100 with 20 unread bytes asks for 80.
                buffer_.EnsureCapacity(dataSize - (buffer_.WriteOffset - buffer_.ReadOffset));
                if ((bufferSize - ProtocolHeaderSize) >= dataSize) { // we have all we need

                    // The header is consumed first, so ReadOffset points at the payload for the
                    // adopt or set call.
                    buffer_.Processed(ProtocolHeaderSize);
                    if (m_adopt) {
                        m.AdoptBytes(buffer_.GetBytes(), buffer_.ReadOffset, dataSize);
                    }
                    else {
                        m.SetBytes(buffer_.GetBytes(), buffer_.ReadOffset, dataSize);
                    }
                    // Consuming the payload leaves ReadOffset at the next message's header.
                    buffer_.Processed(dataSize);

                    byteCount_ = ProtocolHeaderSize + dataSize;
                    processed = true;
                }
                else {
                    byteCount_ = 0;
                }
            }
            catch (OutOfMemoryException) {
                // Failures while sizing or reading the buffer become fatal protocol errors that
                // carry the announced length.
                throw new IxraVoProtocolException(
                    "Could not allocate the " + dataSize + " bytes to process the current string message",
                    true
                );
            }
            catch (OverflowException) {
                throw new IxraVoProtocolException(
                    "Overflow. Message size indicated in header [" + dataSize + "] too large to process",
                    true
                );
            }

            return processed;
        }

        public IIxraVoMessage GetNewMessage() {
            return new IxraVoStringMessage();
        }

        /// <summary>
        /// Creates the message itself and returns null, not a partial message, while more bytes are
        /// needed.
        /// </summary>
        public IIxraVoMessage ProcessBuffer(IxraVoBuffer buffer_, out int byteCount_) { // throws IxraVoProtocolException {

            IxraVoStringMessage m = new IxraVoStringMessage();
            if (ProcessBuffer(buffer_, m, out byteCount_)) return m;
            return null;
        }

        #endregion

        #region IIxraVoOutboundProtocol Members

        public IxraVoBuffer CreateBuffer(IIxraVoMessage message_) {

            IxraVoStringMessage ms = (IxraVoStringMessage)message_;

            byte[] payload;
            int offset, count;

            ms.GetBytes(out payload, out offset, out count);
            // For example, a 5-byte payload gives a 9-byte array: 00 00 00 05, then the payload.
            byte[] buffer = new byte[ProtocolHeaderSize + count];

            byte[] header = AsBytes(count);

            Array.Copy(header, buffer, ProtocolHeaderSize);
            Array.Copy(payload, offset, buffer, ProtocolHeaderSize, count);

            return new IxraVoBuffer(buffer, buffer.Length);
        }

        public void PrepareForSend(
            IIxraVoMessage message_, 
            out IxraVoBoundedBuffer content_,
            out IxraVoBoundedBuffer prefix_,
            out IxraVoBoundedBuffer suffix_
        ) {

            IxraVoStringMessage ms = (IxraVoStringMessage)message_;
            byte[] bytes;
            int offset, count;
            ms.GetBytes(out bytes, out offset, out count);
            content_ = new IxraVoBoundedBuffer(bytes, offset, count);

            // The framer receives content_ by ref and supplies the prefix and suffix buffers; no
            // length header is written here.
            m_framer.PrepareForSend(ref content_, out prefix_, out suffix_);
        }


        public void PrepareForSend(IIxraVoMessage message_, out IxraVoBoundedBuffer[] contentList_, out int numBuffers_, out int msgSizeHint_, out IxraVoBoundedBuffer prefix_, out IxraVoBoundedBuffer suffix_) {
            throw new NotSupportedException("This is not supported for string protocol");
        }

        /// <summary>
        /// Returns false for every message, which matches the list form of PrepareForSend throwing.
        /// </summary>
        public bool ContainsMultipleBuffers(IIxraVoMessage message_) { 
            return false;
        }

        #endregion

    }
}
