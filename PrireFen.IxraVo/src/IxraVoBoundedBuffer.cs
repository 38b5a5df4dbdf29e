/*
 * Wraps a byte array with three absolute positions: a start offset, a read position and a write
 * position. Writers report stored bytes through BytesPutInBuffer and readers report consumed bytes
 * through Processed, each clamped so the write position stays within the array and reads never
 * pass the write position. Static sizes checked by SetAllocAndReadSize set the array length used
 * by the sized constructor.
 */
using System;
using System.Net.Sockets;
using PrireFen.Tools.Log;

namespace PrireFen.IxraVo {
	public struct IxraVoBoundedBuffer {
		public static readonly int DEFAULT_ALLOC_SIZE = 8196;
		public static readonly int DEFAULT_READ_SIZE = 8196;
		public static readonly IxraVoBoundedBuffer VOID_BUFFER;

		/// <summary>
		/// Shared by every instance, so a call to the sized constructor changes the length of all
		/// buffers it allocates later.
		/// </summary>
		private static int ALLOC_SIZE = DEFAULT_ALLOC_SIZE;
		private static int READ_SIZE = DEFAULT_READ_SIZE;

		public IxraVoBoundedBuffer(byte[] bytes_)
			: this(bytes_, 0, bytes_.Length) {}

		public IxraVoBoundedBuffer(byte[] bytes_, int offset_, int length_) {
			m_Bytes = bytes_;
			m_CurrentPtr = offset_;
			m_ReadPtr = offset_;
			// The write position is absolute, like the read position: length_ bytes from offset_.
			m_PutSize = offset_ + length_;
		}

		public IxraVoBoundedBuffer(int allocSize_, int readSize_) {
			SetAllocAndReadSize(allocSize_, readSize_);
			m_Bytes = new byte[ALLOC_SIZE];
			m_CurrentPtr = 0;
			m_ReadPtr = 0;
			m_PutSize = 0;
		}

		/// <summary>
		/// The copy shares the same byte array but keeps its own positions.
		/// </summary>
		public IxraVoBoundedBuffer(IxraVoBoundedBuffer src_) {
			m_Bytes = src_.m_Bytes;
			m_CurrentPtr = src_.m_CurrentPtr;
			m_ReadPtr = src_.m_ReadPtr;
			m_PutSize = src_.m_PutSize;
		}

		public static void SetAllocAndReadSize(int allocSize_, int readSize_) {
			if (allocSize_ <= 0 || readSize_ <= 0) {
				throw new ArgumentException("The size must be greater than 0");
			}
			if (allocSize_ < readSize_) {
				throw new ArgumentException("Alloc size cannot be smaller than read size");
			}
			// For example, 8192 and 2048 pass, while 8192 and 3000 throw because the remainder is
			// 2192.
			if (allocSize_ % readSize_ != 0) {
				throw new ArgumentException("Alloc size should be a multiple of read size");
			}
			ALLOC_SIZE = allocSize_;
			READ_SIZE = readSize_;
		}

		public bool Allocated{ 
			get{ return m_Bytes != null; }
		}

		public static int AllocSize{ 
			get{ return ALLOC_SIZE; }
		}

		public static int ReadSize{ 
			get{ return READ_SIZE; }
		}

		/// <summary>
		/// The write position is not moved, so bytes that were already read count as unprocessed
		/// again.
		/// </summary>
		public void Reset() {
			m_ReadPtr = m_CurrentPtr;
		}

		/// <summary>
		/// For example, with write 100 and read 90, Processed(20) moves read to 100 and returns 10.
		/// </summary>
		public int Processed(int count_){
			int size = UnProcessedBytesSize;
			int processed;
			if( count_ > size ){
				m_ReadPtr = m_ReadPtr + size;
				processed = size;
			} else {
				m_ReadPtr = m_ReadPtr + count_;
				processed = count_;
			}
			return processed;
		}

		public int BytesPutInBuffer(int count_){
			// Counts only the space after the write position; bytes that have already been read
			// are not reclaimed.
			int size = Capacity;
			int putsize;
			if( count_ > size ){
				m_PutSize = m_PutSize + size;
				putsize = size;
			} else {
				m_PutSize = m_PutSize + count_;
				putsize = count_;
			}
			return putsize;
		}

		public byte[] GetBytes() {
			return m_Bytes;
		}

		public int StartOffset{
			get{ return m_CurrentPtr; }
			set{ m_CurrentPtr = value; }
		}

		public int WriteOffset{
			get{ return m_PutSize; }
			set{ m_PutSize = value; }
		}

		public int ReadOffset{
			get{ return m_ReadPtr; }
		}

		public int UnProcessedBytesSize{
			get{ return m_PutSize - m_ReadPtr; }
		}

		public int Capacity{
			get{ return m_Bytes.Length - m_PutSize; } 
		}

		private byte[] m_Bytes;
		private int m_CurrentPtr;
		private int m_ReadPtr;
		private int m_PutSize;
	}



}
