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
		public IxraVoMemoryStream(byte[] buffer_) : base(buffer_) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_) : base(buffer_, index_, count_) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_, bool writable_) : base(buffer_, index_, count_, writable_) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, int index_, int count_, bool writable_, bool publiclyVisible_) : base(buffer_, index_, count_, writable_, publiclyVisible_) 
		{
		}
		public IxraVoMemoryStream(byte[] buffer_, bool writable_) : base(buffer_, writable_) 
		{
		}
		public IxraVoMemoryStream(int capacity_) : base(capacity_) 
		{
		}

		// IIxraVoUnderlyingByteRetrieval interface

		byte[] IIxraVoUnderlyingByteRetrieval.RetrieveData(ref int start_, int length_)
		{			
			// Returns the whole internal buffer, which can run past Length; callers must bound
			// reads themselves, and start_ is left unchanged.
			return this.GetBuffer();
		}

		IxraVoChunkTypeEnum IIxraVoUnderlyingByteRetrieval.RetrieveNextChunk(out byte[] data_, out int start_, out int length_)
		{
			// The buffer may be longer than the data, so length_ is taken from Length rather than
			// from the array size.
			data_ = this.GetBuffer();
			start_ = 0;
			length_ = (int) this.Length;
			// Moving to the end marks the stream's contents as consumed by this call.
			this.Seek(0, System.IO.SeekOrigin.End);
			return IxraVoChunkTypeEnum.LAST;
		}
	}
}
