/*
 * Serves reads first from a private copy of bytes handed in beforehand, and only then passes reads
 * through to the pipe via the base stream. Read and BeginRead both go through
 * ConsumeInitialReadBufferAndDoRead, which copies held bytes under a lock and advances the shared
 * read offset. When it returns true, the base class does the read. A single read never mixes held
 * bytes with pipe bytes, so a request larger than what remains gets a short count. Asynchronous
 * reads served from held bytes are wrapped in a dummy operation, which EndRead recognizes by its
 * type.
 */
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
		
		public IxraVoInitialReadStream( IxraVoInitialReadStream src_) 
		{
			m_pipe = src_.m_pipe;
			m_ownPipe = false;
			SetInitialReadBuffer(src_.m_initialReadBuffer, 0, src_.m_initialReadBuffer.Length);
		}

		protected override void AssignLayer( IIxraVoLayer src_ )
		{
			IxraVoInitialReadStream source = (IxraVoInitialReadStream) src_;
			m_pipe = source.m_pipe;
			m_ownPipe = false;
			SetInitialReadBuffer(source.m_initialReadBuffer, 0, source.m_initialReadBuffer.Length);
			// Offset and consumed flag are copied after SetInitialReadBuffer, because that call
			// resets them to zero and false.
			m_readOffset = source.m_readOffset;
			m_initialReadBufferConsumed = source.m_initialReadBufferConsumed;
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
			// A private copy is kept, so later changes to the caller's array do not change what
			// reads return.
			m_initialReadBuffer = new byte[ size_ ];
			Array.Copy( buffer_, offset_, m_initialReadBuffer, 0, size_ );
		}
		
		public bool IsInitialReadBufferConsumed
		{
			get
			{
				bool consumed;
				lock( this )
				{
					consumed = m_initialReadBufferConsumed;
				}
				return consumed;
			}
		}
		
		
		public override IAsyncResult BeginRead( byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_ )
		{			
			int bytesToRead = 0;
			IAsyncResult ar;
			if (!ConsumeInitialReadBufferAndDoRead(buffer_, offset_, count_, ref bytesToRead))
			{
				IxraVoDummyIntAsyncOperation op = new IxraVoDummyIntAsyncOperation( cb_, state_ );
				op.Result = bytesToRead;
				op.Execute();
				ar = op;
			}
			else
			{
				ar = base.BeginRead(buffer_, offset_, count_, cb_, state_);
			}
			return ar;		
		}
		
		protected bool ConsumeInitialReadBufferAndDoRead(byte[] buffer_, int offset_, int count_, ref int bytesToRead_)
		{
			bool readFromBase = false;
			lock( this )
			{
				// An empty held buffer has nothing to serve, so the read goes to the pipe.
				if (!m_initialReadBufferConsumed && m_readOffset < m_initialReadBuffer.Length)
				{

					// Example: with 10 held bytes and offset 4, a count of 4 returns 4 bytes. A
					// count of 8 returns only the remaining 6, moves the offset to 10 and marks
					// the buffer consumed.
					if (m_initialReadBuffer.Length - m_readOffset > count_)
					{
						bytesToRead_ = count_;
					}
					else
					{
						bytesToRead_ = m_initialReadBuffer.Length - m_readOffset;
					}
					
					Array.Copy(m_initialReadBuffer, m_readOffset, buffer_, offset_, bytesToRead_);
					m_readOffset += bytesToRead_;
					
					if (m_readOffset == m_initialReadBuffer.Length)
					{
						m_initialReadBufferConsumed = true;
					}
				}
				else
				{
					
					readFromBase = true;
				}
			}
			return readFromBase;		
		}
		
		public override int EndRead( IAsyncResult res_ )
		{
			int result;
			// Only reads served from the held buffer produce this dummy type, so its stored count
			// is returned instead of asking the base stream.
			if(res_ is IxraVoDummyIntAsyncOperation)
			{
				IxraVoDummyIntAsyncOperation op = (IxraVoDummyIntAsyncOperation) res_;
				op.EndOperation();
				result = op.Result;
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
