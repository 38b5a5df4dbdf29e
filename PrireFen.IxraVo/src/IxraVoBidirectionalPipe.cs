/*
 * An in-memory byte pipe with two ends: the public constructor builds a partner end that points
 * back at it, and bytes written to either end are copied into the other end's read side. A chunk
 * goes straight to the oldest waiting read when nothing is buffered; otherwise it is appended to a
 * buffer that later reads drain. m_listLock guards the buffer, the read queue and the
 * end-of-stream flag together, so a writer on one end and a reader on the other can run on
 * different threads. Complete and SetException end reads that are still waiting.
 */
using System;
using System.Collections;

namespace PrireFen.IxraVo
{
	public class IxraVoBidirectionalPipe : IxraVoAbstractStream, IIxraVoIOPipe
	{
		protected const int TIMEOUT = 100000000;
		protected IxraVoBidirectionalPipe m_otherPipe;
		protected object m_listLock = new object();
		/// <summary>
		/// Reads begun while no bytes were buffered, oldest first; AddToReadQueue, Complete and
		/// SetException dequeue them.
		/// </summary>
		protected Queue m_readOperations = new Queue();
		protected IxraVoBuffer m_buffer = new IxraVoBuffer();
		/// <summary>
		/// Set by Complete; once the buffer is empty, reads then finish at once with 0 bytes
		/// instead of waiting.
		/// </summary>
		protected bool m_isComplete = false;
		public IxraVoBidirectionalPipe()
		{
			// The second constructor's extra parameter only tells the two constructors apart, so
			// the partner is built without creating a third end.
			m_otherPipe = new IxraVoBidirectionalPipe(this, 0); 
		}
		protected IxraVoBidirectionalPipe(IxraVoBidirectionalPipe other_, int thisIsNotACopyConstructor_)
		{
			m_otherPipe = other_;
			// Copies the partner's ID onto the end that created it, so the pair starts with one
			// shared ID.
			m_otherPipe.ID = ID;
		}
		public IxraVoID ID
		{
			get{return m_id;}
			set{m_id = value;}
		}
		public void Complete()
		{
			lock(m_listLock)
			{
				m_isComplete = true;
				// Reads already waiting find the buffer empty, so they end with 0 bytes too.
				while(m_readOperations.Count > 0)
				{
					IxraVoBytesAsyncOperation readOp = (IxraVoBytesAsyncOperation)m_readOperations.Dequeue();
					using(readOp.AcquireLock())
					{
						if(!readOp.Cancelled)
						{
							readOp.Result = 0;
							readOp.InvokeCallbacks();
						}
					}
				}
			}
		}
		/// <summary>
		/// Fails each read waiting now with e_. The end-of-stream flag stays unset, so reads begun
		/// afterwards wait or take buffered bytes as usual.
		/// </summary>
		public void SetException(Exception e_)
		{
			lock(m_listLock)
			{
				while(m_readOperations.Count > 0)
				{
					IxraVoBytesAsyncOperation readOp = (IxraVoBytesAsyncOperation)m_readOperations.Dequeue();
					readOp.Exception = e_;
					readOp.InvokeCallbacks();
				}
			}
		}
		public void Reset()
		{
			m_buffer.SetReadOffset(0);
		}
		public void AddToReadQueue(Byte[] toAdd_, int offset_, int count_)
		{
			// The chunk is copied here, so the writer may reuse its array as soon as the call
			// returns.
			Byte[] newToAdd = new Byte[count_];
			Array.Copy(toAdd_, offset_, newToAdd, 0, count_);
			AddToReadQueue(newToAdd);
		}
		public void AddToReadQueue(Byte[] toAdd_)
		{
			lock(m_listLock)
			{
				// Bytes go straight to a waiting read only when nothing is buffered, which keeps
				// their order, because buffered bytes must be read first.
				if(m_buffer.Size == 0 && m_readOperations.Count > 0)
				{
					Byte[] remaining;
					IxraVoBytesAsyncOperation readOp;
					do
					{
						readOp = (IxraVoBytesAsyncOperation)m_readOperations.Dequeue();
						using(readOp.AcquireLock())
						{
							if(!readOp.Cancelled)
							{
								// Example: with 10 bytes and a read of 4, the read gets 4 and the
								// other 6 go back through this method, to the next waiting read or
								// to the buffer.
								if(toAdd_.Length > readOp.Length)
								{
									Array.Copy(toAdd_, 0, readOp.Bytes, readOp.Start, readOp.Length);
									readOp.Result = readOp.Length;
									remaining = new Byte[toAdd_.Length - readOp.Length];
									Array.Copy(toAdd_, readOp.Length, remaining, 0, remaining.Length);
									readOp.InvokeCallbacks();
									AddToReadQueue(remaining);
								}
								else
								{
									Array.Copy(toAdd_, 0, readOp.Bytes, readOp.Start, toAdd_.Length);
									readOp.Result = toAdd_.Length;
									readOp.InvokeCallbacks();
								}
								return;
							}
						}
					}while(readOp.Cancelled && m_readOperations.Count > 0);
				}
				// Reached when bytes are buffered, when no read waits, or when every waiting read
				// was cancelled.
				m_buffer.EnsureCapacity(toAdd_.Length);
				Array.Copy(toAdd_, 0, m_buffer.GetBytes(), m_buffer.WriteOffset, toAdd_.Length);
				m_buffer.BytesPutInBuffer(toAdd_.Length);
			}
		}
		public IxraVoBidirectionalPipe OtherPipe
		{
			get{return m_otherPipe;}
		}
		public override object Clone()
		{
			return new IxraVoBidirectionalPipe();
		}
		public override IAsyncResult BeginWrite(Byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_)
		{
			IxraVoDummyAsyncOperation operation = new IxraVoDummyAsyncOperation(cb_, state_);
			// The write finishes at once: the bytes are queued on the partner end, and the
			// operation completes without waiting for a reader.
			m_otherPipe.AddToReadQueue(buffer_, offset_, count_);
			operation.Execute();
			return operation;
		}
		public override void EndWrite(IAsyncResult res_)
		{
			((IxraVoDummyAsyncOperation)res_).EndOperation();
		}
		public override IAsyncResult BeginRead(Byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_)
		{
			IxraVoBytesAsyncOperation operation = new IxraVoBytesAsyncOperation(buffer_, offset_, count_, 
				IxraVoLoopPoolImpl.Instance(), cb_, state_);
			lock(m_listLock)
			{
				// A read is served at once when the buffer holds bytes. With 10 buffered, a read
				// of 4 gets 4 and leaves 6; a read of 16 gets all 10.
				if(m_buffer.Size == 0)
				{
					if(!m_isComplete)
					{
						m_readOperations.Enqueue(operation);
						return operation;
					}
					else
					{
						operation.Result = 0;
					}
				}
				else if(m_buffer.Size > operation.Length)
				{
					Array.Copy(m_buffer.GetBytes(), m_buffer.ReadOffset, operation.Bytes, operation.Start, operation.Length);
					m_buffer.Processed(operation.Length);
					operation.Result = operation.Length;
				}
				else
				{
					Array.Copy(m_buffer.GetBytes(), m_buffer.ReadOffset, operation.Bytes, operation.Start, m_buffer.Size);
					operation.Result = m_buffer.Size;
					m_buffer.Processed(m_buffer.Size);
				}	
			}
			// A read served at once runs its callbacks after the lock is released, while a queued
			// read is finished later by the writer, under the lock.
			operation.InvokeCallbacks();
			
			return operation;
		}
		public override int EndRead(IAsyncResult res_)
		{
			IxraVoBytesAsyncOperation operation = (IxraVoBytesAsyncOperation)res_;
			operation.EndOperation();
			return operation.Result;
		}
		public override void Write(Byte[] buffer_, int offset_, int size_)
		{
			m_otherPipe.AddToReadQueue(buffer_, offset_, size_);
		}
		public override int Read(Byte[] buffer_, int offset_, int size_)
		{
			int bytesRead;
			IxraVoBytesAsyncOperation ar = (IxraVoBytesAsyncOperation)BeginRead(buffer_, offset_, size_, null, null);
			// Blocks up to ReadTimeout, or TIMEOUT when none is set, and throws if the read has not
			// finished by then.
			if(ar.TryToComplete(ReadTimeout > 0 ? ReadTimeout : TIMEOUT))
			{
				// Rethrows an exception that SetException gave the read.
				ar.EndOperation();
				bytesRead = ar.Result;
			}
			else
			{
				throw new System.Exception("Operation timed out");
			}
			return bytesRead;
		}
		IAsyncResult IIxraVoIOPipe.BeginWrite(Byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_)
		{
			return BeginWrite(buffer_, offset_, count_, cb_, state_);
		}
		void IIxraVoIOPipe.EndWrite(IAsyncResult res_)
		{
			EndWrite(res_);
		}
		void IIxraVoIOPipe.SyncWrite(Byte[] buffer_, int offset_, int count_, int timeoutMilliseconds_)
		{
			WriteTimeout = timeoutMilliseconds_;
			Write(buffer_, offset_, count_);
		}
		IAsyncResult IIxraVoIOPipe.BeginRead(Byte[] buffer_, int offset_, int count_, AsyncCallback cb_, Object state_)
		{
			return BeginRead(buffer_, offset_, count_, cb_, state_);
		}
		int IIxraVoIOPipe.EndRead(IAsyncResult res_)
		{
			return EndRead(res_);
		}
		int IIxraVoIOPipe.SyncRead(Byte[] buffer_, int offset_, int count_, int timeoutMilliseconds_)
		{
			// The timeout stays in ReadTimeout, so later Read calls on this end use it too.
			ReadTimeout = timeoutMilliseconds_;
			return Read(buffer_, offset_, count_);
		}
		void IIxraVoIOPipe.Close()
		{
			Close();
		}
	}
}
