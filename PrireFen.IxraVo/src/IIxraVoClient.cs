/*
 * Declares the client side of a connection. A client can connect synchronously, asynchronously
 * with caller state, or through BeginConnect and EndConnect, each optionally with an explicit
 * address, an authentication context or a retry choice. It exposes the chosen addresses, retry
 * limits and connection state, and reports progress through disconnect, retry, error, state and
 * connect events.
 */
using System;

namespace PrireFen.IxraVo
{

   //
   // Public Interface Classes.
   //
   
   public interface IIxraVoClient
   {
      //
      // Public instance methods.
      //

      void AsyncConnect(object state_);
      void AsyncConnect(IIxraVoAddress address_, object state_);
      void SyncConnect();
      void SyncConnect(IIxraVoAddress address_);
      /// <summary>
      /// The BeginConnect overloads follow the .NET asynchronous pattern: cb_ is called on
      /// completion with an IAsyncResult carrying state_, and that result is then passed to
      /// EndConnect.
      /// </summary>
      IAsyncResult BeginConnect(AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(
         IIxraVoAuthenticationContext security_,
         AsyncCallback cb_,
         object state_);
      IAsyncResult BeginConnect(bool doRetry_, AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(
         IIxraVoAddress address_, AsyncCallback cb_, object state_);
      IAsyncResult BeginConnect(IIxraVoAddress address_,
         IIxraVoAuthenticationContext security_,
         AsyncCallback cb_,
         object state_);
      IAsyncResult BeginConnect(
         IIxraVoAddress address_, bool doRetry_, AsyncCallback cb_, object state_);
      /// <summary>
      /// Takes the IAsyncResult returned by one of the BeginConnect overloads.
      /// </summary>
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

      //
      // Public instance events.
      //

      event IxraVoDisconnectDelegate OnDisconnect;
      event IxraVoRetryDelegate OnRetry;
      event IxraVoErrorDelegate OnError;
      event IxraVoStateDelegate OnState;
      event IxraVoConnectDelegate OnConnect;
   }

}
