using System.IO;

/// <summary>
/// Summary description for IxraVoMemoryStream.
/// </summary>
namespace PrireFen.IxraVo
{
	public class IxraVoMemoryStream : MemoryStream, IIxraVoUnderlyingByteRetrieval
	{
		public IxraVoMemoryStream() : base() 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_) : base(buffer_, 0, buffer_.Length, true, true) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_) : base(buffer_, index_, count_, true, true) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_, bool writable_) : base(buffer_, index_, count_, writable_, true) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_, bool writable_, bool publiclyVisible_) : base(buffer_, index_, count_, writable_, publiclyVisible_) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, bool writable_) : base(buffer_, 0, buffer_.Length, writable_, true) 
		{
		}
		public IxraVoMemoryStream(int capacity_) : base(capacity_) 
		{
		}

		// IIxraVoUnderlyingByteRetrieval interface

		byte[] IIxraVoUnderlyingByteRetrieval.RetrieveData(ref int start_, int length_)
		{			
			// Returns the whole internal buffer, which can run past Length; callers must bound
			// reads themselves, and start_ is moved by where the stream's bytes start in it.
			System.ArraySegment<byte> bytes;
			this.TryGetBuffer(out bytes);
			start_ += bytes.Offset;
			return this.GetBuffer();
		}

		IxraVoChunkTypeEnum IIxraVoUnderlyingByteRetrieval.RetrieveNextChunk(out byte[] data_, out int start_, out int length_)
		{
			// The buffer may be longer than the data, so length_ is taken from Length rather than
			// from the array size.
			// A stream over part of a caller's array starts at its index there, not at 0.
			System.ArraySegment<byte> bytes;
			this.TryGetBuffer(out bytes);
			data_ = this.GetBuffer();
			start_ = bytes.Offset;
			length_ = (int) this.Length;
			// Moving to the end marks the stream's contents as consumed by this call.
			this.Seek(0, System.IO.SeekOrigin.End);
			return IxraVoChunkTypeEnum.LAST;
		}
	}
}
