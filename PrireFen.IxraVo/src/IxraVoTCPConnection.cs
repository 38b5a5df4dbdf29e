namespace PrireFen.IxraVo
{
   /// <summary>
   /// The parameterless constructor and the protected (loop_, id_) one build no layers. Only the
   /// other constructors call ConstructLayers.
   /// </summary>
   public class IxraVoTCPConnection : IxraVoAbstractLayersConnectionAdapter
   {

      //
      // Public instance constructors.
      //

      public IxraVoTCPConnection()
      {
      }

      public IxraVoTCPConnection(IIxraVoLoop loop_)
         :
         base(loop_)
      {
         // No address yet, and reading is enabled from the start.
         ConstructLayers(null, DEFAULT_PROTOCOL, true);
      }
      
      public IxraVoTCPConnection(
         IIxraVoLoop loop_,
         IIxraVoAddress address_,
         bool enableInitialRead_)
         :
         base(loop_)
      {
         ConstructLayers(address_, DEFAULT_PROTOCOL, enableInitialRead_);
      }

      /// <summary>
      /// As above, with the connection's name given instead of a generated one.
      /// </summary>
      public IxraVoTCPConnection(
         IIxraVoLoop loop_,
         IIxraVoAddress address_,
         IxraVoID id_,
         bool enableInitialRead_)
         :
         base(loop_, id_)
      {
         ConstructLayers(address_, DEFAULT_PROTOCOL, enableInitialRead_);
      }

      /// <summary>
      /// Builds no layers, so a derived class can construct them with its own protocol.
      /// </summary>
      protected IxraVoTCPConnection(IIxraVoLoop loop_, IxraVoID id_)
         :
         base(loop_, id_)
      {
      }

      //
      // Protected instance methods.
      //

      protected virtual void ConstructLayers(
         IIxraVoAddress address_,
         IIxraVoProtocol protocol_,
         bool enableInitialRead_)
      {
         m_config . CallAs = this;
         
         m_addrSel =
            new IxraVoAddressSelector();
         m_connCtrl =
            new IxraVoConnectionController();
         m_tcpChannel =
            new IxraVoTCPChannel();
         m_transport =
            new IxraVoMessageTransport();
         // The transport must implement IIxraVoControllableLayer, or this cast throws.
         m_controllable = (IIxraVoControllableLayer) m_transport;
         // protocol_ must implement both the outbound and inbound interfaces. The casts fail here,
         // at construction.
         m_transmitter =
            new IxraVoMessageTransmitter((IIxraVoOutboundProtocol) protocol_);
         m_receiver =
            new IxraVoMessageReceiver((IIxraVoInboundProtocol) protocol_);
         m_ioStream =
            new IxraVoIOStream();
         m_readingEnabled = enableInitialRead_;
         // The transport starts with the same reading setting the connection keeps.
         m_transport . ReadingEnabled = m_readingEnabled;
         m_endPointList = m_addrSel;
         
         // Set last, once every layer and the end point list exist.
         PrimaryAddress = address_;
      }

      //
      // IxraVoAbstractLayersConnectionAdapter Member Functions.
      //

      protected override IIxraVoLayer BuildLayers()
      {
         IIxraVoLayer returnValue;

         // Layers run top to bottom in this order. A proxy, when set, sits between the tap and the
         // TCP channel.
         if(m_proxy == null)
         {
            m_rootLayer = IxraVoLayerUtils.BuildAndConfigureChain(
               m_config, 
               m_connCtrl,
               m_addrSel,
               (IIxraVoLayer) m_transport,
               m_receiver,
               m_transmitter,
               m_tap,
               m_tcpChannel,
               m_ioStream
               );
         }
         else
         {
            m_rootLayer = IxraVoLayerUtils.BuildAndConfigureChain(
               m_config,
               m_connCtrl,
               m_addrSel,
               (IIxraVoLayer) m_transport,
               m_receiver,
               m_transmitter,
               m_tap,
               (IxraVoAbstractProxy) m_proxy,
               m_tcpChannel,
               m_ioStream
               );
         }
         // Only valid after the chain is configured. The pipe must be a IxraVoSocket.
         m_socket = (IxraVoSocket) m_ioStream . IOPipe;
         
         returnValue = m_rootLayer;
         return returnValue;
      }

      //
      // Protected instance member data.
      //

      protected IxraVoConnectionController m_connCtrl;
      protected IxraVoAddressSelector m_addrSel;
      protected IxraVoTCPChannel m_tcpChannel;
      protected IxraVoMessageTransmitter m_transmitter;
      protected IxraVoMessageReceiver m_receiver;
      protected IxraVoIOStream m_ioStream;
      /// <summary>
      /// A field initializer runs before any constructor body, so ConstructLayers can use it. Each
      /// connection gets its own instance.
      /// </summary>
      protected readonly IIxraVoProtocol DEFAULT_PROTOCOL =
         new IxraVoByteProtocol();

   }

}
