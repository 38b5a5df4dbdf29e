/*
 * Describes an object that connects, reconnects and reports. It connects synchronously, with
 * caller state, or through BeginConnect and EndConnect with an optional address, authentication
 * context or retry choice. It has primary and backup addresses, retry limits and a state that can
 * be read or set, and raises events for each stage of a connection.
 */
using System;
using System.Windows.Forms;

namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //
   
   public interface IIxraVoConnectable
   {
      //
      // Public instance methods.
      //

      void AsyncConnect(object state_);
      /// <summary>
      /// Declares the same members as IIxraVoClient without deriving from it. It adds transient
      /// reconnect settings and events.
      /// </summary>
      void AsyncConnect(IIxraVoAddress address_, object state_);
      void SyncConnect();
      void SyncConnect(IIxraVoAddress address_);
      IAsyncResult BeginConnect(AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(
         IIxraVoAuthenticationContext security_,
         AsyncCallback cb_,
         object state_);
      IAsyncResult BeginConnect(bool doRetry_, AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(
         IIxraVoAddress address_, AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(
         IIxraVoAddress address_,
         IIxraVoAuthenticationContext security_,
         AsyncCallback cb_,
         object state_);
      IAsyncResult BeginConnect(
         IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_);
      void EndConnect(IAsyncResult res_);
      void Close();

      //
      // Public instance properties.
      //

      IIxraVoAddress Address { get; }
      IIxraVoAddress PrimaryAddress { get; set; }
      IIxraVoAddress BackupAddress { get; set; }
      DateTime ConnectTime { get; }
      IxraVoConnectionStateEnum State { get; }
      string InfoMessage { get; }
      bool RetryFlag { get; set; }
      long RetryTime { get; set; }
      long MaxRetryTime { get; set; }
      int MaxRetries { get; set; }
      int MaxDisconnects { get; set; }
      bool IsConnected { get; }
      bool IsEstablished { get; }
      IIxraVoLoop NetLoop { get; }
	  /// <summary>
	  /// These two add a transient-reconnect switch and its duration as a TimeSpan, whereas the
	  /// retry timings above are plain long values.
	  /// </summary>
	  bool TransientReconnect { get; set; }
	  TimeSpan TransientReconnectSpan { get; set; }

      //
      // Public instance events.
      //

      event IxraVoDisconnectDelegate OnDisconnect;
      event IxraVoRetryDelegate OnRetry;
      event IxraVoErrorDelegate OnError;
      event IxraVoStateDelegate OnState;
      event IxraVoConnectDelegate OnConnect;
	  /// <summary>
	  /// Three transient-stage events with their own delegate types, raised in addition to the five
	  /// shared with IIxraVoClient.
	  /// </summary>
	  event IxraVoTransientDisconnectDelegate OnTransientDisconnect;
	  event IxraVoTransientRetryDelegate OnTransientRetry;
	  event IxraVoTransientReconnectDelegate OnTransientReconnect;
   }

   /// <summary>
   /// Inherits every member above and adds an indexed address table beside the primary and backup
   /// properties, plus fail-back and keep-alive settings.
   /// </summary>
   public interface IIxraVoConnectable2 : IIxraVoConnectable
   {
      IIxraVoAddress GetAddress(int index_);
      void SetAddress(int index_, IIxraVoAddress address_);
      IxraVoFailBackEnum FailBack { get; set; }
      bool KeepAlive { get; set; }
   }
} 
