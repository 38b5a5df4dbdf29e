using System.Net.Sockets;
using System;

namespace PrireFen.IxraVo
{
	/// <summary>
	///	IxraVoBuffer - This is a type implementation that helps to readily expand the buffer if required.
	///	It is bidirectional accessible and is based on a queue data structure. The base type is byte[] so that it can 
	///	be passed to basically System.IO.Stream (BeginRead) / with m_maxReadSize. 
	///	
	///	The class is intended so that storing data copies are only relatively shallow.
	/// 
	///	It is assumed that the head is any arbitrary value in the beginning of the stream, so that all 
	///	operations are offset-based with data copies only when the existing buffer capacity is exceeded.
	/// 
	///	The buffer copies happen are as follows :
	///		1. Read- Since each read could give a stream of arbitrary length , the buffer doubles its size when required
	///		2. Writing to the buffer - the buffer could dynamically ensure that the required capacity is available
	///		This should be seldom, because, the buffer can be created with a sufficient initial capacity
	///
	///	All throw exceptions only when outside buffer limits are accessed or if there are no bytes in the queue.
    /// </summary>
    public class IxraVoBuffer
    {
        #region Constructor
        /// <summary>
        /// A new buffer starts with room for two maximum reads, 16384 bytes at the default of 8192.
        /// </summary>
        public IxraVoBuffer()
		{
			m_buffer = new byte[2*m_maxReadSize];
        }
        /// <summary>
        /// shallowCopy defaults to false so that the creator of the IxraVoBuffer can retain the buffer_. To make explicit shallow copy
        /// this can be set to true. NOTE: If this is true, the underlying buffer given at the construction does not have the extra MaxReadSize 
        /// space which is usually available. In the case of shallow copy, this is left unused perhaps till EnsuerCapacity gets called at a later
        /// time where it will get sized appropriately.
        /// </summary>
        /// <param name="buffer_"></param>
        /// <param name="shallowCopy_"></param>
        public IxraVoBuffer(byte[] buffer_, bool shallowCopy_)
        {
            if (shallowCopy_)
            {
                // The caller's array is used directly and treated as completely filled, so there
                // is no spare room until a later expansion.
                m_buffer = buffer_;
                m_tail = buffer_.Length;
            }
            else
            {
                SetBytes(buffer_, 0, buffer_.Length);
            }
        }
        /// <summary>
        /// Bit of redundant, but just to make it clear.
        /// </summary>
        /// <param name="buffer_"></param>
        public IxraVoBuffer( byte[] buffer_ )
        {
            SetBytes(buffer_, 0, buffer_.Length);
        }

		/// <summary>
		/// Constructor that writes data into the IxraVoBuffer.
		/// </summary>
		/// <param name="buffer_"></param>
		/// <param name="size_"></param>
        public IxraVoBuffer( byte[] buffer_, int size_ )
        {
			SetBytes(buffer_, 0, size_);
		}

        /// <summary>
        /// Constructor that writes data into the IxraVoBuffer.
        /// </summary>
        /// <param name="buffer_"></param>
        /// <param name="offset_"></param>
        /// <param name="size_"></param>
        public IxraVoBuffer(byte[] buffer_, int offset_, int size_)
        {
            SetBytes(buffer_, offset_, size_);
        }
        #endregion

        #region Buffer_Clear
        public void Clear()
        {
            m_buffer = new byte[2 * m_maxReadSize];
            m_head = 0;
            m_tail = 0;
        }
        #endregion
        #region Buffer_Status
        /// <summary>
        /// Number of bytes in the buffer not yet processed.
        /// </summary>
        public int Size
        {
            get
            {
                return m_tail - m_head;
            }
        }

        /// <summary>
        /// Marks if buffer has been completely processed based on head and tail pointers.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (m_head == m_tail);
            }
        }

        /// <summary>
        /// Gives the write offset for the underlying buffer.
        /// </summary>
        public int WriteOffset
        {
            get
            {
                return m_tail;
            }
        }

        /// <summary>
        /// Gives the read offset for the underlying buffer.
        /// </summary>
        public int ReadOffset
        {
            get
            {
                return m_head;
            }
        }

        protected internal void SetReadOffset(int position_)
        {
            m_head = position_;
        }
        #endregion
        #region Bytes_Size_Processed
		/// <summary>
		/// Returns the underlying buffer.
		/// </summary>
		/// <returns></returns>
        public byte[] GetBytes()
        {
			return m_buffer;
		}

		/// <summary>
		/// Sets the buffer.
		/// </summary>
		/// <param name="buffer_"></param>
        public void SetBytes(byte[] buffer_)
        {
            SetBytes(buffer_, buffer_.Length);
		}



		/// <summary>
		/// sets the bytes from the offset 
		/// </summary>
		/// <param name="buffer_"></param>
		/// <param name="size_"></param>
        public void SetBytes(byte[] buffer_, int size_)
        {
            SetBytes(buffer_, 0, size_);
		}

		/// <summary>
		/// overloaded to accept an offset with additional memory allocated to buffer.
		/// </summary>
		/// <param name="buffer_"></param>
		/// <param name="offset_"></param>
		/// <param name="size_"></param>
        public void SetBytes(byte[] buffer_, int offset_, int size_)
        {
			// size_ bytes are taken from offset_ on.
			m_tail = size_;
			// Capacity is rounded up to whole read units plus room to spare, e.g. 10000 bytes at
			// 8192 gives 10000 / 8192 + 2 = 3 units, 24576 bytes.
			int numIncrements = m_tail / m_maxReadSize + 2;
			m_buffer = new byte[ numIncrements * m_maxReadSize ];
            Array.Copy(buffer_, offset_, m_buffer, 0, m_tail);
		}
		/// <summary>
		/// This logically removes the portion of the buffer with the head as the offset.
		/// </summary>
		/// <param name="numOfBytesProcessed_"></param>
		/// <returns> Returns for clarity...</returns>
        public int Processed(int numOfBytesProcessed_)
        {
            // No bounds check; processing more than Size leaves the head past the tail.
            m_head += numOfBytesProcessed_;
            return numOfBytesProcessed_;
        }

		/// <summary>
		/// This adds additional bytes to the buffer. 
		/// </summary>
		/// <param name="numBytesRead_"></param>
		/// <returns> Returns for clarity...</returns>
        public int BytesPutInBuffer(int numBytesRead_)
        {
            m_tail += numBytesRead_;
			// The tail is advanced first, then the buffer is compacted or grown so at least one
			// full read of space stays after the tail for the next BeginRead.
			ExpandBufferIfRequired();
            return numBytesRead_;
		}
		/// <summary>
		/// Copies small bytes to the back of the buffer
		/// No advanced checks are built in...careful with what you pass in...
		/// </summary>
		/// <param name="byte_"></param>
		/// <returns></returns>
		public void AddToBackOfBuffer(byte[] byte_)
		{
			// Capacity is made sure first, because the copy below writes at WriteOffset directly.
			EnsureCapacity(byte_.Length);
			Array.Copy(byte_, 0, m_buffer, WriteOffset, byte_.Length);
			BytesPutInBuffer(byte_.Length);
		}/// <summary>
         /// Called to allocate a new buffer and copy everything from the old one. Used for serialization/deserialization
         /// </summary>
         /// <param name="newSize_"></param>
        public void EnsureCapacityWithFullCopy(int newSize_)
        {
            // Capacity counts only the room after the tail, and the check is strict, so an exact
            // fit still reallocates.
            if (Capacity > newSize_)
                return;
            // Replace it with a new buffer  of the required size and copy entire buffer...
            byte[] newBuffer = new byte[WriteOffset + newSize_ + 2 * MaxReadSize];
            Array.Copy(m_buffer, 0, newBuffer, 0, WriteOffset);
            m_buffer = newBuffer;
        }
        /// <summary>
        /// Allocates a new buffer if existing space is not enough.
        /// </summary>
        /// <param name="newSize_"></param>
        public void EnsureCapacity(int newSize_)
        {
            if (Capacity > newSize_)
                return;
            // With nothing unread, the old contents are dropped instead of copied and both offsets
            // reset to 0.
            if (Size == 0)
            {
                m_buffer = new byte[newSize_ + 2 * MaxReadSize];
                m_head = m_tail = 0;
                return;
            }
            // Replace it with a new buffer of the required size.
            byte[] newBuffer = new byte[Size + newSize_ + 2 * MaxReadSize];
            // Only the unread region is moved, so after this the head is 0 and the tail equals
            // Size.
            Array.Copy(m_buffer, m_head, newBuffer, 0, m_tail - m_head);
            m_buffer = newBuffer;

            m_tail -= m_head;
            m_head = 0;
        }
        #endregion
        #region Buffer_Store_Retrieve
        /// <summary>
        /// Stores / Copies a given byte_[] to local buffer
        /// </summary>
        /// <param name="size_"></param>
        public void Store(byte[] buffer_, int offset_, int size_)
		{
			// Room for size_ bytes is made first, then the tail is moved; the index is worked out
			// after expansion because compaction can shift the tail.
			EnsureCapacity(size_);
			m_tail += size_;
			ExpandBufferIfRequired();
			int index = m_tail - size_;
            Array.Copy(buffer_, offset_, m_buffer, index, size_);
        }

        /// <summary>
        /// Function copies as much data from the local buffer to the given buffer or upto "length_".
        /// </summary>
        /// <param name="buffer_"></param>
        public void Retrieve(byte[] buffer_)
        {
            Retrieve(buffer_, 0, buffer_.Length);
        }
        /// <summary>
        /// Function copies passed in length of bytes from the local buffer to the given buffer from the specified offset.
        /// </summary>
        /// <param name="buffer_"></param>
        /// <param name="length_"></param>
        public void Retrieve(byte[] buffer_, int offset_, int length_)
        {
            if (Size < length_)
            {
                throw new ArgumentException("Specified length is larger than the available number of bytes", "length_");
            }
            // This checks the length against the whole destination and ignores offset_, so a large
            // offset can still overflow inside Array.Copy.
            if (buffer_.Length < length_)
            {
                throw new ArgumentException("Specified length is larger than the capacity of the passed in buffer", "length_");
            }
            Array.Copy(m_buffer, m_head, buffer_, offset_, length_);
            Processed(length_);
        }
        /// <summary>
        /// Increases the Buffer Size if Tail is closer to the end.
        /// </summary>
        private void ExpandBufferIfRequired()
        {
            // Check if nearing the end of buffer... or if not enough space, and Data could move to the beginning
            const int thumbRule = 1;
            // First choice is compaction: when fewer than one read of space is left after the tail
            // but the unread data plus one read fits, the data slides to index 0 with no
            // allocation.
            if ((m_tail + thumbRule * m_maxReadSize) > m_buffer.Length &&
                (m_tail - m_head + thumbRule * m_maxReadSize) <= m_buffer.Length)
            {
                Array.Copy(m_buffer, m_head, m_buffer, 0, m_tail - m_head);
                m_tail -= m_head;
                m_head = 0;
            }
            else if ((m_tail - m_head + thumbRule * m_maxReadSize) > m_buffer.Length)
            {
                // Create a bigger buffer
                byte[] newBuffer = new byte[m_buffer.Length * 2];
                Array.Copy(m_buffer, m_head, newBuffer, 0, m_tail - m_head);
                m_tail -= m_head;
                m_head = 0;
                m_buffer = newBuffer;
            }
        }
        /// <summary>
        /// Used to get capacity for reading stream and also ensure capacity purpose
        /// </summary>
        public int Capacity
        {
            get
            {
                return m_buffer.Length - m_tail;
            }
        }
        #endregion
        #region Indexer
        public byte this[int offset_]
        {
            get
            {
                // The index is relative to the head, so [0] is the first unprocessed byte; only
                // the array's own bounds are checked.
                return (m_buffer[m_head + offset_]);
            }
        }
        #endregion
        #region Base_Methods

        public override string ToString()
        {
            return "IxraVoBuffer [" + base.ToString() + "] Tile=" + m_tail.ToString();
        }
        #endregion

        #region State_Resolvers

        /// <summary>
        /// This is static, so changing MaxReadSize affects the sizing of every buffer created or
        /// grown afterwards.
        /// </summary>
        protected static int m_maxReadSize = 8192;

        public static int MaxReadSize
        {
            get
            {
                return m_maxReadSize;
            }
            set
            {
                m_maxReadSize = value;
            }
        }
        #endregion

        #region Declaration
        /// <summary>
        /// The underlying bytes.
        /// </summary>
        protected byte[] m_buffer;


        /// <summary>
        /// The header index of the underlying bytes.
        /// </summary>
        protected int m_head = 0;
        /// <summary>
        /// The tail index of the underlying bytes.
        /// </summary>
        protected int m_tail = 0;
        #endregion

    } // End - IxraVoBuffer class.
}
