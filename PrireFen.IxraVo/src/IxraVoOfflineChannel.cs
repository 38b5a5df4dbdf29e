using System;
using System.Net;
using System.Net.Sockets;

namespace PrireFen.IxraVo {

  /// <summary>
  /// A channel that never connects. EndPoint always reads as null and ignores assignments. Every
  /// connect path completes at once and yields null, and Close and Disconnect do nothing.
  /// </summary>
  public class			IxraVoOfflineChannel 
                : IxraVoIOChannelBase {

    #region Overrides

    /// <summary>
    /// Yields a new default channel rather than a copy of this one.
    /// </summary>
    protected override IxraVoAbstractLayer    CloneAbstractLayer()
    {

      return new IxraVoOfflineChannel();

    }

    //--IxraVoIOChannelBase

    protected override IIxraVoEndPoint EndPoint 
    { 
      get 
      { 
        return null;
      } 
      set 
      { 
      } 
    }

    /// <summary>
    /// There is nothing to connect to, so the operation is done at once and cb_ is invoked.
    /// </summary>
    protected override IAsyncResult	BeginConnect(AsyncCallback cb_, object state_)	 {

      IxraVoAsyncOperation aRes = new IxraVoAsyncOperation(cb_, state_);
      aRes.OperationDoneNotifyUser();
			
      return aRes;
    }

    protected override IIxraVoEndPoint EndConnect(IAsyncResult res_)	{

      ((IxraVoAsyncOperation) res_).EndOperation();

      return null;

    }

    protected override IIxraVoEndPoint	SyncConnect(int timeOutMilliseconds_)	{

      return null;
    }

    protected override void Close() { 
    }

    protected override void Disconnect() { 
    }

    #endregion


    #region Construction

    public              IxraVoOfflineChannel() : base() {
      
    }

    #endregion

  }
}
