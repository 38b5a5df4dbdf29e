/*
 * A message whose payload is a byte range (array, offset, length), plus an attached transport
 * context. Constructors and setters either adopt the caller's array as is or copy the range into a
 * new array. Strings are decoded from the range on demand. Assign shares another message's array
 * and context.
 */
using System;

using System.Text;

namespace PrireFen.IxraVo {
  public class IxraVoStringMessage : IIxraVoMessage, IIxraVoByteStore {
    protected byte[] m_bytes = null;
    protected int m_offset;
    protected int m_length;
    protected IIxraVoTransportMessageContext m_context = null;

    public IxraVoStringMessage () {}

    public IxraVoStringMessage ( string str_, Encoding encoding_ ) {      
      m_bytes = encoding_.GetBytes ( str_ );
      m_offset = 0;
      m_length = m_bytes.Length;
    }

    /// <summary>
    /// Adopts by default: the caller's array is kept, not copied.
    /// </summary>
    public IxraVoStringMessage ( byte[] bytes_ ) 
      : this ( bytes_, true ) {}
    
    
    public IxraVoStringMessage ( byte[] bytes_, bool adopt_ ) 
      : this ( bytes_, 0, bytes_.Length, adopt_ ) {}
    
    /// <summary>
    /// With adopt_ true the array and range are kept as given. Otherwise only the range is copied
    /// into a fresh array starting at offset 0.
    /// </summary>
    public IxraVoStringMessage ( byte[] bytes_, int start_, int length_,
                                  bool adopt_ ) {
      if ( adopt_ == true ) {
        AdoptBytes ( bytes_, start_, length_ );
      }else {
        SetBytes ( bytes_, start_, length_ );
      }
    }


    public int UnderlyingByteCount {
      get {
        // Payload plus framing header, e.g. a 10-byte payload counts as 10 + ProtocolHeaderSize.
        return m_length + IxraVoStringProtocol.ProtocolHeaderSize;
      }
    }

    public void SetBytes ( byte[] bytes_, int offset_, int length_ ) {
      m_bytes = new byte[ length_ ];
      Array.Copy ( bytes_, offset_, m_bytes, 0, length_ );
      m_offset = 0;
      m_length = length_;
    }

    /// <summary>
    /// Hands out the internal array itself, so callers must respect offset and length rather than
    /// assume offset 0.
    /// </summary>
    public void GetBytes ( out byte[] bytes_, out int offset_, out int length_ ){
      bytes_ = m_bytes;
      offset_ = m_offset;
      length_ = m_length;
    }

    public void Adopt ( byte[] bytes_ ) {
      m_bytes = bytes_;
      m_offset = 0;
      m_length = bytes_.Length;
    }

    public void AdoptBytes ( byte[] bytes_, int offset_, int length_ ) {
      m_bytes = bytes_;
      m_offset = offset_;
      m_length = length_;
    }

    public override string  ToString () {
      return this.String;
    }
    
    /// <summary>
    /// Always decodes UTF-8, even if the string constructor used another encoding; GetString covers
    /// that case.
    /// </summary>
    public string String {
      get {
        return Encoding.UTF8.GetString ( m_bytes, m_offset, m_length );
      }
    }

    public string GetString ( Encoding encoding_ ) {
      return encoding_.GetString ( m_bytes, m_offset, m_length );
    }

    /// <summary>
    /// msg_ must be a IxraVoStringMessage or the cast throws; the byte array is shared, not
    /// copied.
    /// </summary>
    public void Assign ( IIxraVoMessage msg_ ) {
      IxraVoStringMessage sbMsg = ( IxraVoStringMessage )msg_;
      m_bytes = sbMsg.m_bytes;
      m_offset = sbMsg.m_offset;
      m_length = sbMsg.m_length;
      m_context = sbMsg.MessageContext;
    }

    public IIxraVoTransportMessageContext MessageContext {
      get {
        return m_context;
      }
      set {
        m_context = value;
      }
    }
  }
}
