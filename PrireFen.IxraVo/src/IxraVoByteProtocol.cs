/*
 * Turns all of an inbound buffer's unread bytes into one raw byte message, and on send exposes a
 * message's bytes as one bounded buffer that IxraVoByteMessageFramer frames with a prefix and
 * suffix. The adopt flag chosen at construction decides whether an inbound message receives the
 * bytes through AdoptBytes or through SetBytes. Every message passed in must be an
 * IxraVoByteMessage, the type GetNewMessage returns, or the casts throw InvalidCastException.
 * Sending a message as several buffers is not supported.
 */
namespace PrireFen.IxraVo {
  public class			IxraVoByteProtocol : IIxraVoProtocol, 
                IIxraVoInboundProtocol, IIxraVoOutboundProtocol {
		
      protected IxraVoByteMessageFramer    m_framer;

      /// <summary>
      /// The default constructor chooses adopt = true, so inbound messages go through AdoptBytes.
      /// </summary>
      public              IxraVoByteProtocol() : this(true) {
      
      }

      protected bool  m_adopt = true;
      public              IxraVoByteProtocol(bool adopt_) {
        
        m_adopt = adopt_;
        m_framer = new IxraVoByteMessageFramer();

      }



      //--IIxraVoOutboundProtcol Methods
      public IIxraVoMessage GetNewMessage() {
        
        return new IxraVoByteMessage();


      }

      //--IIxraVoInboundProtocol Methods
      public bool    ProcessBuffer(IxraVoBuffer buffer_, 
                                  IIxraVoMessage message_, 
                                  out int byteCount_) {
      
        // An empty buffer leaves message_ untouched, sets byteCount_ to 0 and returns false.
        bool processed = false;

        byteCount_ = buffer_.Size;
        if(byteCount_ > 0) {
        
          // message_ must be an IxraVoByteMessage, such as one from GetNewMessage. Any other type
          // throws InvalidCastException.
          IxraVoByteMessage byteMessage 
            = (IxraVoByteMessage) message_;
          
          if(m_adopt) {

            byteMessage.AdoptBytes(buffer_.GetBytes(), buffer_.ReadOffset, buffer_.Size);
          }
          else
          {
            byteMessage.SetBytes(buffer_.GetBytes(), buffer_.ReadOffset, buffer_.Size);
          }

          // Marks the whole unread range as consumed, so the same bytes are not handed over again.
          // For example, with ReadOffset 10 and Size 40, the message gets bytes 10 to 49 and
          // byteCount_ is 40.
          buffer_.Processed(byteCount_);
          processed = true;
        }

        return processed;

      }

      /// <summary>
      /// Convenience form that supplies a fresh message and returns null instead of false when the
      /// buffer has no unread bytes.
      /// </summary>
      public IIxraVoMessage    ProcessBuffer(IxraVoBuffer buffer_,
                                              out int byteCount_) {

        IxraVoByteMessage byteMessage 
          = new IxraVoByteMessage();

        IIxraVoMessage result;

        if(ProcessBuffer(buffer_, byteMessage, out byteCount_)) {
          result = byteMessage;
        }
        else
          result = null;
        
        return result;

      }


      /// <summary>
      /// The reverse of ProcessBuffer: wraps a byte message's array, read offset and size in an
      /// IxraVoBuffer.
      /// </summary>
      public IxraVoBuffer      CreateBuffer(IIxraVoMessage message_) {
      
        byte[] buffer;
        int readOffset;
        int size;

        ((IxraVoByteMessage) message_).GetBytes(out buffer,
                                                  out readOffset,
                                                  out size);
        
        return new IxraVoBuffer(buffer, readOffset, size);


      }

      public void                PrepareForSend(IIxraVoMessage message_, 
                                        out IxraVoBoundedBuffer content_,
                                        out IxraVoBoundedBuffer prefix_, 
                                        out IxraVoBoundedBuffer suffix_) {

        IxraVoByteMessage byteMessage 
          = (IxraVoByteMessage) message_;

        byte[] bytes;
        int offset;
        int size;
        
        byteMessage.GetBytes(out bytes,
                              out offset,
                              out size);

        content_ = new IxraVoBoundedBuffer(bytes, offset, size);

        // content_ is passed by ref, so the framer may adjust it while it produces prefix_ and
        // suffix_.
        m_framer.PrepareForSend(ref content_,
                                out prefix_,out suffix_);
      
      }

      public void PrepareForSend(IIxraVoMessage message_,
                                  out IxraVoBoundedBuffer[] contentList_,
                                  out int numBuffers_,
                                  out int msgSizeHint_,
                                  out IxraVoBoundedBuffer prefix_, 
                                  out IxraVoBoundedBuffer suffix_) {

        throw new System.NotSupportedException("This is not supported for string protocol");

      }

      /// <summary>
      /// Always false, which matches the single-buffer PrepareForSend being the only send path that
      /// works.
      /// </summary>
      public bool       ContainsMultipleBuffers(IIxraVoMessage message_) {
      
        return false;

      
      }







  }
}
