/*
 * Decides whether a length-prefixed message has fully arrived, keeping its progress in the ref
 * arguments between calls.
 */
namespace PrireFen.IxraVo {
  public class IxraVoStringMessageFrameInspector
    : IIxraVoMessageFrameInspector {
    public bool IsComplete ( byte[] buffer_, int start_, int length_,
                             ref int msgStart_, ref int msgCurrLength_,
                             ref int msgLengthHint_ ) {
      bool msgComplete = false;
      long msgLength;
      
      // A negative hint means the header is not yet parsed, and with fewer than ProtocolHeaderSize
      // bytes it stays unparsed. The first four bytes are a big-endian length, e.g. 00 00 01 02
      // gives 258.
      if ( msgLengthHint_ < 0 ) {
        if ( length_ >= IxraVoStringProtocol.ProtocolHeaderSize ) {
          msgLength = ( ( buffer_[ start_ + 0 ] << 24 ) & 0xFF000000 ) | 
                      ( ( buffer_[ start_ + 1 ] << 16 ) & 0x00FF0000 ) | 
                      ( ( buffer_[ start_ + 2 ] <<  8 ) & 0x0000FF00 ) |
                      ( ( buffer_[ start_ + 3 ]       ) & 0x000000FF );

          if ( msgLength > int.MaxValue ) {
            throw new System.IO.InvalidDataException (
              "Message length prefix out of range: " + msgLength );
          }

          msgStart_ = start_ + IxraVoStringProtocol.ProtocolHeaderSize;
          msgLengthHint_ = ( int )msgLength;
          msgCurrLength_ = length_ - IxraVoStringProtocol.ProtocolHeaderSize;
        }

      }else {
        msgCurrLength_ = msgCurrLength_ + length_;
      }
      
      // Clamping to the hint keeps bytes of a following message out of the count, e.g. 300 bytes
      // received against a hint of 258 report 258.
      if ( ( msgCurrLength_ > 0 ) && ( msgCurrLength_ >= msgLengthHint_ ) ) {
        msgCurrLength_ = msgLengthHint_;
        msgComplete = true;
      }
      
      return msgComplete;
    }


  }
}
