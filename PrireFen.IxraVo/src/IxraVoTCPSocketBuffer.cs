/*
 * Obsolete IxraVoBuffer variant. It adds copying reads over the unread region between m_head and
 * m_tail, and an opaque ParseState slot. Peek copies without consuming. Retrieve copies, then
 * passes the byte count to the base class's Processed.
 */
using System;

namespace PrireFen.IxraVo {
  [Obsolete ( "Version: 2.0 Use IxraVoBuffer instead.")]
  public class IxraVoTCPSocketBuffer : IxraVoBuffer {
    protected object m_parseState = null;

    public IxraVoTCPSocketBuffer () : base () {}

    public IxraVoTCPSocketBuffer ( byte[] buffer_ ) : base ( buffer_ ) {}

    public IxraVoTCPSocketBuffer ( byte[] buffer_, int size_ )
      : base ( buffer_, size_ ) {}

    public IxraVoTCPSocketBuffer ( byte[] buffer_, int offset_, int size_ )
      : base ( buffer_, offset_, size_ ) {}

    [Obsolete ( "Version: 1.1 Do not use this method, it is a cloning "
                + "method typically it results in slower parsing")]
    public byte[] Peek () {
      byte[] sampleBytes = new byte[ m_tail - m_head ];
      Array.Copy ( m_buffer, m_head, sampleBytes, 0, m_tail - m_head );
      return sampleBytes;
    }

    [Obsolete ( "Version: 1.1 Do not use this method, it is a cloning "
                + "method typically it results in slower parsing")]
    public byte[] Peek ( int numBytes_ ) {
      // Same copy as Peek, but of a chosen count starting at m_head.
      byte[] sampleBytes = new byte[ numBytes_ ];
      Array.Copy ( m_buffer, m_head, sampleBytes, 0, numBytes_ );
      return sampleBytes;
    }

    [Obsolete ( "Version: 1.1 Do not use this method, it is a cloning "
                + "method typically it results in slower parsing")]
    public byte[] Retrieve ( int numBytes_ ) {
      // The copy is taken before Processed is told the bytes are used.
      byte[] returnBytes = Peek ( numBytes_ );
      Processed ( numBytes_ );
      return returnBytes;
    }

    [Obsolete ( "Version: 1.1 Do not use this method, it is a cloning "
                + "method typically it results in slower parsing" )]
    public byte[] Retrieve () {
      byte[] returnBytes = Peek ();
      // The copy's length is m_tail - m_head, so the whole unread region goes to Processed.
      Processed ( returnBytes.Length );
      return returnBytes;
    }

    /// <summary>
    /// This class never reads it; a stored value stays until replaced.
    /// </summary>
    public object ParseState {
      get {return m_parseState;}
      set {m_parseState = value;}
    }

    public override string ToString () {
      // Appends the tail index to the base description.
      string buffStr = "IxraVoTCPSocketBuffer [" + base.ToString ()
                     + "] Tile=" + m_tail;
      return buffStr;
    }
  }
}
