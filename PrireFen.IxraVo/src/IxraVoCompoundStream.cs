/*
 * A non-seekable in-memory stream that reads in order across a growing list of bounded buffers
 * added by Write, BeginWrite or AddBuffer. A read that arrives after every added byte has been
 * consumed is queued until AddBuffer supplies more data, Complete ends the stream or SetException
 * fails it. m_readOpQueue doubles as the lock around the buffer list, the counters and the queue.
 * m_length totals the unread bytes of each buffer at the moment it was added, and
 * m_totalNumBytesProcessed counts bytes handed to reads, so when the two are equal there is
 * nothing left to read.
 */
using System;
using System.IO;

using System.Collections;

namespace PrireFen.IxraVo {

  public class			IxraVoCompoundStream : System.IO.Stream {

    #region Member Variables
    /// <summary>
    /// Starting capacity of m_buffers; IncreaseArraySize doubles it whenever it is full.
    /// </summary>
    protected static readonly int  DEFAULT_INITIAL_SIZE = 4;
    /// <summary>
    /// Wait limit handed to TryToComplete by the synchronous Read.
    /// </summary>
    protected static readonly int TIMEOUT = 1000000;
    /// <summary>
    /// Only slots 0 to m_numBuffers-1 are filled; the slots after them are null.
    /// </summary>
    protected IxraVoBoundedBuffer[]   m_buffers;
    protected int                     m_numBuffers;
    
    /// <summary>
    /// Buffer that reads currently drain. ReadFromBuffers moves it forward when a buffer is empty,
    /// and Reset sets it back to 0.
    /// </summary>
    protected int                     m_currBufferIndex;

    #endregion



    #region Construction

    public              IxraVoCompoundStream() {
    
      m_buffers
        = new IxraVoBoundedBuffer[DEFAULT_INITIAL_SIZE];

      m_readOpQueue = new Queue();

    }

    #endregion



    #region Properties

    public              IxraVoBoundedBuffer[]    Buffers {
      
      get {
      
        return m_buffers;

      }
    }

    public               int    NumberOfBuffers {

      get {
      
        return m_numBuffers;

      
      }

    }

    #endregion

    #region Methods
    
    public     void     Complete(){
    
      // After this, a read that finds no unread bytes completes with 0 instead of queuing. Reads
      // already queued wait at the end of the stream, so they end with 0 too.
      lock (m_readOpQueue) {
        m_isComplete = true;
        while (m_readOpQueue.Count > 0) {
          IxraVoBytesAsyncOperation readOp =
              (IxraVoBytesAsyncOperation)m_readOpQueue.Dequeue();
          using (readOp.AcquireLock()) {
            // Cancelled reads are dropped without their callbacks.
            if (!readOp.Cancelled) {
              readOp.Result = 0;
              readOp.InvokeCallbacks();
            }
          }
        }
      }

    }
    /// <summary>
    /// Takes no lock, so call it only while no read and no AddBuffer is running. m_length and
    /// m_isComplete are kept, and reading resumes at the first buffer with the processed count back
    /// at 0.
    /// </summary>
    public     void    Reset() { 
      m_currBufferIndex = 0;
      m_totalNumBytesProcessed = 0;
      for(int i = 0 ; i < m_numBuffers ; i++)
        m_buffers[i].Reset();
    }


    /// <summary>
    /// Fails every queued read with e_. m_isComplete stays false, so a later read on an exhausted
    /// stream is queued again.
    /// </summary>
    public     void     SetException(Exception e_) {
      lock (m_readOpQueue) {
        while (m_readOpQueue.Count > 0) {
          IxraVoBytesAsyncOperation readOp =
              (IxraVoBytesAsyncOperation)m_readOpQueue.Dequeue();
          readOp.Exception = e_;
          readOp.InvokeCallbacks();
        }
      }
    }


    public     void    AddBuffer(IxraVoBoundedBuffer buffer_) {
      // The buffers are changed under the read lock, so a read never sees a slot before it is
      // filled.
      lock (m_readOpQueue) {
        if(m_buffers.Length == m_numBuffers)
          IncreaseArraySize();
        m_buffers[m_numBuffers++] = buffer_;
        // For example, a buffer holding 100 unread bytes raises Length by 100.
        m_length += buffer_.UnProcessedBytesSize;
        // New data may satisfy reads that were waiting on an exhausted stream.
        ProcessPendingRequests();
      }
    }


    private    void    IncreaseArraySize() {
      // array out of space! double the size
      IxraVoBoundedBuffer[] newBufferArr = 
        new IxraVoBoundedBuffer[m_buffers.Length * 2];
      // Only the filled slots are copied; for example, a full array of 4 becomes an array of 8
      // with the same 4 entries.
      Array.Copy(m_buffers, 0, newBufferArr, 0, m_numBuffers); 
      m_buffers = newBufferArr;
    }


    /// <summary>
    /// Serves queued reads in arrival order for as long as unread bytes remain. Each read gets
    /// whatever ReadFromBuffers can copy, which may be less than it asked for, and cancelled reads
    /// are dequeued without a callback.
    /// </summary>
    private    void     ProcessPendingRequests() {

      // AddBuffer calls this while already holding the same lock; Monitor locks are reentrant, so
      // this does not deadlock.
      lock (m_readOpQueue) {
        while (m_totalNumBytesProcessed < m_length  && m_readOpQueue.Count > 0) {
          IxraVoBytesAsyncOperation readOp = 
            (IxraVoBytesAsyncOperation)m_readOpQueue.Dequeue();
          using (readOp.AcquireLock()) {
            if (!readOp.Cancelled) {
               int numBytesProcessed = 0;
               ReadFromBuffers(readOp.Bytes, readOp.Start, readOp.Length,
                     ref numBytesProcessed);
               readOp.Result = numBytesProcessed;
               readOp.InvokeCallbacks();
            }
          }
        }
      }
    }


    /// <summary>
    /// Under the lock there are three outcomes. If the stream is drained and complete, the result
    /// is 0 at once. If it is drained but still open, the read is queued and its callbacks run
    /// later. Otherwise the available bytes are copied at once, possibly fewer than count_.
    /// </summary>
    public override IAsyncResult    BeginRead(byte[] bytes_, int offset_, int count_, 
                                       AsyncCallback cb_, object state_) {

      IxraVoBytesAsyncOperation ar = new IxraVoBytesAsyncOperation(
              bytes_, offset_, count_, IxraVoLoopPoolImpl.Instance(), cb_, state_);

      lock (m_readOpQueue) {
        if (m_totalNumBytesProcessed == m_length) { 
          if (m_isComplete) {
            ar.Result = 0;
          }
          else {
            m_readOpQueue.Enqueue(ar);
            return ar;
          }
        }
        else {
          int numBytesProcessed = 0;
          ReadFromBuffers(ar.Bytes, ar.Start, ar.Length, ref numBytesProcessed);
          ar.Result = numBytesProcessed;
        }
      }
      // Reads that finish at once run their callbacks after the lock is released. Queued reads run
      // theirs inside the lock, from AddBuffer, Complete or SetException.
      ar.InvokeCallbacks();
      return ar;
    }


    public override int     EndRead(IAsyncResult ar_) {

      IxraVoBytesAsyncOperation readOp = 
        (IxraVoBytesAsyncOperation)ar_; 
      readOp.EndOperation();
      // The number of bytes copied, which is 0 at the end of the stream.
      return readOp.Result;
    }


    /// <summary>
    /// Waits through TryToComplete for at most TIMEOUT. EndOperation runs only when that wait
    /// succeeds; otherwise Result is returned without it.
    /// </summary>
    public override int Read(byte[] bytes_, int offset_, int count_) {
      IxraVoBytesAsyncOperation readOp = 
        (IxraVoBytesAsyncOperation)BeginRead(bytes_, offset_, count_, 
                                              null, null);
      // Rethrows an exception that SetException gave the read.
      if (readOp.TryToComplete(TIMEOUT))
        readOp.EndOperation();
      return readOp.Result;
    }


    /// <summary>
    /// Recursively copies up to count_ bytes into bytes_ from offset_ on and adds the copied count
    /// to numBytesProcessed_; every caller holds the m_readOpQueue lock. It stops when the buffers
    /// run out, when it meets a buffer that is not Allocated, or when count_ reaches 0, and a
    /// buffer with no unread bytes moves m_currBufferIndex forward. For a 40-byte request with 30
    /// bytes left in the current buffer, Processed returning 30 leaves count_ at 10, and the next
    /// call takes those 10 from the following buffer.
    /// </summary>
    private    void    ReadFromBuffers(byte[] bytes_, int offset_, 
                                     int count_, ref int numBytesProcessed_) {
      if (m_currBufferIndex >= m_numBuffers) return;
      // A buffer that is not Allocated ends the read, even when later buffers hold data.
      if (!m_buffers[m_currBufferIndex].Allocated) return;
      if (m_buffers[m_currBufferIndex].UnProcessedBytesSize == 0) {
        if (m_currBufferIndex == m_numBuffers) 
          return;    
        else if (m_currBufferIndex < m_numBuffers) {
          m_currBufferIndex++;
          ReadFromBuffers(bytes_, offset_, count_, ref numBytesProcessed_);
          return;
        }
      }
      int readOffset = m_buffers[m_currBufferIndex].ReadOffset;
      int numBytesProcessed = m_buffers[m_currBufferIndex].Processed(count_);
      Array.Copy(m_buffers[m_currBufferIndex].GetBytes(), readOffset, 
                  bytes_, offset_, numBytesProcessed);
      offset_ += numBytesProcessed;
      count_ -= numBytesProcessed;
      numBytesProcessed_ += numBytesProcessed; 
      // Keeps the comparison with m_length in BeginRead and ProcessPendingRequests accurate.
      m_totalNumBytesProcessed += numBytesProcessed;
      if (count_ == 0) return;
      ReadFromBuffers(bytes_, offset_, count_, ref numBytesProcessed_);
    }


    /// <summary>
    /// Completes synchronously. AddBuffer may satisfy queued reads before ar.Execute completes the
    /// write's own operation.
    /// </summary>
    public override IAsyncResult    BeginWrite(byte[] bytes_, int offset_, 
                                        int size_, AsyncCallback cb_, object state_) {

      IxraVoDummyAsyncOperation ar = 
        new  IxraVoDummyAsyncOperation(cb_, state_);
      IxraVoBoundedBuffer buffer = new IxraVoBoundedBuffer(bytes_, 
                                            offset_, size_);
      AddBuffer(buffer);
      ar.Execute();

      return ar;
    }


    public override void     EndWrite(IAsyncResult ar_) {
      ((IxraVoDummyAsyncOperation)ar_).EndOperation();    
    }


    public override void     Write(byte[] bytes_, int offset_, int size_) {
      IxraVoBoundedBuffer buffer = new IxraVoBoundedBuffer(bytes_, 
                                          offset_, size_);
      AddBuffer(buffer);
    }
    #endregion

    #region Base Stream Overrides

    public override    bool    CanRead { 

      get {
      
        return true;

      }
    }

    public override    bool    CanWrite { 

      get {
      
        return true;

      }
    }

    public override    bool    CanSeek { 
      
      get {
      
        return false;


      }
    }

    /// <summary>
    /// Nothing is held for an outside sink, so there is nothing to flush.
    /// </summary>
    public override    void    Flush() {
    }

    /// <summary>
    /// Total bytes added so far, not the bytes still unread.
    /// </summary>
    public override    long    Length { 
      
      get {
      
        return m_length;
        

      }
    }

    public override    long    Position { 
      
      get {
      
        throw new NotSupportedException(
            "Position property is not supported on IxraVoSocketIOStream");

      }

      set {
      
        throw new NotSupportedException(
            "Position property is not supported on IxraVoSocketIOStream");

      }
    }

    public override    long    Seek(long offset_, SeekOrigin origin_)  {
      
      throw new NotSupportedException(
          "Seek method is not supported on IxraVoSocketIOStream");

    }

    public override    void    SetLength(long length_) { 
      
      throw new NotSupportedException(
          "SetLength method is not supported on IxraVoSocketIOStream");
      
    }

    #endregion

    #region Read State

    /// <summary>
    /// Set only by Complete; Reset does not clear it.
    /// </summary>
    protected bool m_isComplete;
    protected int m_totalNumBytesProcessed;
    protected int m_length;
    /// <summary>
    /// Created in the constructor and never replaced, which lets it serve as the lock for all read
    /// state.
    /// </summary>
    protected Queue m_readOpQueue;

    #endregion Read State

  }
}
