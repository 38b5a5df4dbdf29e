using System;

namespace PrireFen.IxraVo
{
	public class IxraVoInitialReadStream:IxraVoIOStream
	{
		protected byte[] m_initialReadBuffer;
		protected int m_readOffset;
		protected bool m_initialReadBufferConsumed;
		
		public IxraVoInitialReadStream()
		{}
		
		public IxraVoInitialReadStream( IIxraVoIOPipe pipe_, bool ownPipe_ ) :
				base( pipe_, ownPipe_ )
		{}
		
		/// <summary>
		/// Starts from the beginning of the source's held bytes, however far the source has read.
		/// </summary>
		public IxraVoInitialReadStream( IxraVoInitialReadStream src_) 
		{
			m_pipe = src_.m_pipe;
			m_ownPipe = false;
			SetInitialReadBuffer(src_.m_initialReadBuffer, 0, src_.m_initialReadBuffer.Length);
		}

		protected override void AssignLayer( IIxraVoLayer src_ )
		{
			IxraVoInitialReadStream source_ = (IxraVoInitialReadStream) src_;
			m_pipe = source_.m_pipe;
			// The copy shares the pipe but does not own it.
			m_ownPipe = false;
			// SetInitialReadBuffer resets the position, so the source's offset and consumed flag
			// must be copied after it.
			SetInitialReadBuffer(source_.m_initialReadBuffer, 0, source_.m_initialReadBuffer.Length);
			m_readOffset = source_.m_readOffset;
			m_initialReadBufferConsumed = source_.m_initialReadBufferConsumed;
		}
		
		protected void Reset()
		{
			lock( this )
			{
				m_readOffset = 0;
				m_initialReadBufferConsumed = false;
			}
		}
		
		public void SetInitialReadBuffer( byte[] buffer_, int offset_, int size_ )
		{
			Reset();
			// The bytes are copied, so the caller may reuse its array.
			m_initialReadBuffer = new byte[ size_ ];
			Array.Copy( buffer_, offset_, m_initialReadBuffer, 0, size_ );
		}
		
		public bool IsInitialReadBufferConsumed
		{
			get
			{
				bool initialReadBufferConsumed_;
				lock( this )
				{
					initialReadBufferConsumed_ = m_initialReadBufferConsumed;
				}
				return initialReadBufferConsumed_;
			}
		}
		
		
		public override IAsyncResult BeginRead( byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_ )
		{			
			int bytesToRead = 0;
			IAsyncResult ar;
			if (!ConsumeInitialReadBufferAndDoRead(buffer_, offset_, count_, ref bytesToRead))
			{
				// A read from memory completes at once through a dummy operation, and EndRead
				// tells the two kinds apart by type.
				IxraVoDummyIntAsyncOperation op_ = new IxraVoDummyIntAsyncOperation( cb_, state_ );
				op_.Result = bytesToRead;
				op_.Execute();
				ar = op_;
			}
			else
			{
				ar = base.BeginRead(buffer_, offset_, count_, cb_, state_);
			}
			return ar;		
		}
		
		/// <summary>
		/// Returns true only once the held bytes are used up. Until then a read is served from
		/// memory alone and may return fewer bytes than asked, rather than topping up from the
		/// pipe. With 10 held bytes, offset 6 and count 8, it copies 4 and marks the buffer
		/// consumed.
		/// </summary>
		protected bool ConsumeInitialReadBufferAndDoRead(byte[] buffer_, int offset_, int count_, ref int bytesToRead)
		{
			bool readFromBase_ = false;
			lock( this )
			{
				// An empty held buffer has nothing to serve, so the read goes to the pipe.
				if (!m_initialReadBufferConsumed && m_readOffset < m_initialReadBuffer.Length)
				{

					if (m_initialReadBuffer.Length - m_readOffset > count_)
					{
						bytesToRead = count_;
					}
					else
					{
						bytesToRead = m_initialReadBuffer.Length - m_readOffset;
					}
					
					Array.Copy(m_initialReadBuffer, m_readOffset, buffer_, offset_, bytesToRead);
					m_readOffset += bytesToRead;
					
					if (m_readOffset == m_initialReadBuffer.Length)
					{
						m_initialReadBufferConsumed = true;
					}
				}
				else
				{
					
					readFromBase_ = true;
				}
			}
			return readFromBase_;		
		}
		
		public override int EndRead( IAsyncResult res_ )
		{
			int result;
			if(res_ is IxraVoDummyIntAsyncOperation)
			{
				IxraVoDummyIntAsyncOperation op_ = (IxraVoDummyIntAsyncOperation) res_;
				op_.EndOperation();
				result = op_.Result;
			}
			else
			{
				result = base.EndRead(res_);
			}
			return result;
		}
		
	
		public override int Read( byte[] buffer_, int offset_, int size_ )
		{
			int bytesToRead = 0;
			int result;
			
			if (ConsumeInitialReadBufferAndDoRead( buffer_, offset_, size_, ref bytesToRead))
			{
				result = base.Read(buffer_, offset_, size_);
			}
			else
			{
				result = bytesToRead;
			}
			return result;
		}		
	}
}
