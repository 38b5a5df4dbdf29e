namespace PrireFen.IxraVo
{
   /// <summary>
   /// A TCP connection whose messages are read and framed by the protocol it is given, instead
   /// of IxraVoTCPConnection's byte protocol.
   /// </summary>
   public class IxraVoProtocolTCPConnection : IxraVoTCPConnection
   {

      public IxraVoProtocolTCPConnection(
         IIxraVoLoop loop_,
         IxraVoInetAddress address_,
         IxraVoID name_,
         bool enableInitialRead_,
         IIxraVoProtocol protocol_)
         :
         base(loop_, name_)
      {
         ConstructLayers(address_, protocol_, enableInitialRead_);
      }

      /// <summary>
      /// No address yet; it is given later through PrimaryAddress or a connect call.
      /// </summary>
      public IxraVoProtocolTCPConnection(
         IIxraVoLoop loop_,
         IxraVoID name_,
         bool enableInitialRead_,
         IIxraVoProtocol protocol_)
         :
         this(loop_, null, name_, enableInitialRead_, protocol_)
      {
      }

   }

}
