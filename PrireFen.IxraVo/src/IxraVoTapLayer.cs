/*
 * A pass-through stream layer that forwards reads and writes to the stream set through
 * StreamLayer. While TapOption is ENABLED, it reports the bytes to OnTap subscribers together with
 * the endpoint from EndPointSetup. Writes are reported before they are forwarded, and reads after
 * the lower stream returns, with the count actually read. BeginRead hands the caller its own async
 * operation, which DoneRead completes with the lower stream's result or exception. StreamLayer,
 * and EndPointSetup whenever tapping is enabled, must be set before use.
 */
using System;
using System.IO;
using System.Net;

namespace PrireFen.IxraVo{


  public class			IxraVoTapLayer : 
  													IxraVoAbstractStream,
													  IIxraVoIOStreamProvider {
	  
    
    #region Member Variables

    /// <summary>
    /// Starts disabled, so no tap events are raised until the option is set to ENABLED.
    /// </summary>
    protected               IxraVoTapLayerOptionEnum     m_tapOption 
                              = IxraVoTapLayerOptionEnum.DISABLED;

    /// <summary>
    /// Handlers receive m_callAs as the sender.
    /// </summary>
    public event IxraVoTapLayerDelegate  OnTap;

    protected   IxraVoAbstractStream    m_stream;
    /// <summary>
    /// Created once in the constructor and reused as the lower-stream callback for every BeginRead.
    /// </summary>
    protected   AsyncCallback             m_doneRead;

    protected   IIxraVoEndPointSetup    m_endPointSetup;

    #endregion


    #region Construction

    public      IxraVoTapLayer() { 
    
      m_doneRead = new AsyncCallback(DoneRead);
    }

    public		override	object Clone() {
      // The clone starts fresh, with tapping disabled, no subscribers, no lower stream and no
      // endpoint setup.
      return new IxraVoTapLayer();
    }
    #endregion


    #region Methods

    //--IIxraVoLayer 
    public    override    void    Close() {

      // Throws NullReferenceException if StreamLayer was never set.
      m_stream.Close();
    
    }

    public    IxraVoTapLayerOptionEnum     TapOption {
    
      get {
      
        return m_tapOption;
      
      }
      set {
      
        m_tapOption = value;
      
      }
    
    }


    //--IIxraVoIOStreamProvider
    IxraVoAbstractStream    IIxraVoIOStreamProvider.Stream {

      get {
      
        // Returns the tap layer itself rather than m_stream, so callers that go through the
        // provider get their traffic reported.
        return this;

      }
    }

    [IxraVoLayerDependency(typeof(IxraVoAbstractStream))]
    public    IxraVoAbstractStream		StreamLayer
    {
      // The property has no getter, so the lower stream is only reachable through m_stream.
      set 
      { 
        m_stream = value;
      }
    }

    [IxraVoLayerDependency(typeof(IIxraVoEndPointSetup))]
    public    IIxraVoEndPointSetup    EndPointSetup 
    {

      
      get {
      
        return m_endPointSetup;

      }

      set 
      {
      
        m_endPointSetup = value;
      
      }

    }

    protected   void        TapNotify(IIxraVoEndPoint endPoint_,
                                      byte[] buffer_, 
                                      int offset_,
                                      int len_,
                                      IxraVoTapTypeEnum tapType_) {
      
      // Checked here too, so a direct call while tapping is disabled does nothing.
      if(m_tapOption == IxraVoTapLayerOptionEnum.ENABLED) {
        
        // A local copy means a handler removed after the null check still leaves a non-null
        // delegate to call.
        IxraVoTapLayerDelegate tapped 
          = this.OnTap;
    
        if(tapped != null)
        {

          IxraVoTapLayerEventArgs  args
            = new IxraVoTapLayerEventArgs(m_id,
                                            endPoint_,
                                            buffer_, 
                                            offset_, 
                                            len_, 
                                            tapType_);
          
          tapped(m_callAs, args);
        }
      }
    }

    //--Stream

    public    override    IAsyncResult    BeginWrite(byte[] buffer_, int offset_, int count_, 
                                          AsyncCallback cb_, object state_) {

      // Testing before the call keeps m_endPointSetup.EndPoint from being read while tapping is
      // disabled, because arguments are evaluated before TapNotify runs.
      if(m_tapOption == IxraVoTapLayerOptionEnum.ENABLED) {
        
        TapNotify(m_endPointSetup.EndPoint,
                  buffer_, offset_, count_,
                  IxraVoTapTypeEnum.SEND);
        
      }
      
      // The lower stream's async result goes straight back to the caller, which is why EndWrite
      // hands it back to m_stream.
      return m_stream.BeginWrite(buffer_, offset_, count_, cb_, state_);
    }

    public    override    void     EndWrite(IAsyncResult res_) {

      m_stream.EndWrite(res_);
    
    }

    public    override    IAsyncResult    BeginRead(byte[] buffer_, int offset_, int count_, 
                                          AsyncCallback cb_, object state_) {

      // Only buffer_ and offset_ are kept; the length reported later is the count the lower stream
      // actually read.
      IxraVoTapLayerAsyncOperation operation
        = new IxraVoTapLayerAsyncOperation(buffer_,
                                            offset_, 
                                            cb_, 
                                            state_);

      // The lower stream's IAsyncResult is not returned. Its completion runs DoneRead, with the
      // tap operation as AsyncState.
      m_stream.BeginRead(buffer_, offset_, count_,
                        m_doneRead, operation);
      
      return operation;
    
    }

    /// <summary>
    /// Runs as the lower stream's read callback. An exception from EndRead or from an OnTap handler
    /// is stored on the operation instead of escaping the callback.
    /// </summary>
    protected   void        DoneRead(IAsyncResult res_) {

      IxraVoTapLayerAsyncOperation operation
        = (IxraVoTapLayerAsyncOperation) res_.AsyncState;

      try {

        operation.m_result = m_stream.EndRead(res_);

        if(m_tapOption == IxraVoTapLayerOptionEnum.ENABLED)
        {
        
          TapNotify(m_endPointSetup.EndPoint,
                    operation.m_buffer, operation.m_offset,
                    operation.m_result,
                    IxraVoTapTypeEnum.READ);
        }

      }
      catch(Exception e) {
      
        operation.Exception = e;
        
      }

      // Completes the operation in every case, so the caller's callback runs after a failure too.
      operation.OperationDoneNotifyUser();

    }

    

    public    override    int     EndRead(IAsyncResult res_) {

      IxraVoTapLayerAsyncOperation operation
        = (IxraVoTapLayerAsyncOperation) res_;

      operation.EndOperation();

      return operation.m_result;
    }

    public    override    void     Write(byte[] buffer_, int offset_, int count_) {

      if(m_tapOption == IxraVoTapLayerOptionEnum.ENABLED) {
        
        TapNotify(m_endPointSetup.EndPoint,
                  buffer_, offset_, count_,
                  IxraVoTapTypeEnum.SEND);

      }
    
      m_stream.Write(buffer_, offset_, count_);
    }

    public    override    int     Read(byte[] buffer_, int offset_, int count_) {
      
      int n = m_stream.Read(buffer_, offset_, count_);
      
      // This runs even when n is 0, so handlers can receive a zero-length READ event.
      if(m_tapOption == IxraVoTapLayerOptionEnum.ENABLED) {
        
        TapNotify(m_endPointSetup.EndPoint,
                  buffer_, offset_, n,
                  IxraVoTapTypeEnum.READ);

      }

      return n;

    }








    #endregion


    /// <summary>
    /// Carries read state from BeginRead to DoneRead and then to EndRead. m_result is set only when
    /// the lower EndRead succeeds and otherwise stays 0.
    /// </summary>
    protected class       IxraVoTapLayerAsyncOperation : 
																			IxraVoAsyncOperation {
      
      public    byte[]    m_buffer;
      public    int       m_offset;
      public    int       m_result;

      public      IxraVoTapLayerAsyncOperation(
          byte[]        buffer_,
          int           offset_,
          AsyncCallback cb_,
          object        state_) : base(cb_, state_) {

        m_buffer = buffer_;
        m_offset = offset_;

      }
    }
  }
}
