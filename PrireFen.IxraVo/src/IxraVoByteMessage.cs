/*
 * Holds a message body as a window (offset and length) into a byte array, plus an optional
 * transport context. Constructors and AdoptBytes keep the caller's array without copying, while
 * SetBytes copies the range into a fresh array starting at offset zero. GetBytes returns the
 * stored array and window as they are, so callers must honor offset and length.
 */
using System;

namespace PrireFen.IxraVo {

public class IxraVoByteMessage : IIxraVoMessage, IIxraVoByteStore {
    protected   byte[] m_bytes;
    protected   int m_offset;
    protected   int m_length;

    protected   IIxraVoTransportMessageContext	m_context;

    public IxraVoByteMessage() {
        m_bytes = new byte[0];
    }

    public IxraVoByteMessage(string str_, System.Text.Encoding encoding_) : this(encoding_.GetBytes(str_)) {
    }

    public IxraVoByteMessage(byte[] bytes_) : this(bytes_, 0, bytes_.Length) {
    }

    public IxraVoByteMessage(byte[] bytes_, int start_, int length_) {
        m_bytes     = bytes_;
        m_offset    = start_;
        m_length    = length_;
    }

    /// <summary>
    /// Reports the whole array length, not the window: a 10-byte window at offset 4 of a 100-byte
    /// array gives 100.
    /// </summary>
    public int UnderlyingByteCount {
        get {
            return m_bytes.Length;
        }
    }

    public void SetBytes(byte[] bytes_, int offset_, int length_) {
        // The copy detaches this message from later changes to the caller's array.
        m_bytes     = new byte[length_];
        Array.Copy(bytes_, offset_, m_bytes, 0, length_);
        m_offset    = 0;
        m_length    = length_;
    }

    public void GetBytes(out byte[] bytes_, out int offset_, out int length_) {
        bytes_      = m_bytes;
        offset_     = m_offset;
        length_     = m_length;
    }

    public void AdoptBytes(byte[] bytes_) {
        m_bytes     = bytes_;
        m_offset    = 0;
        m_length    = bytes_.Length;
    }

    public void AdoptBytes(byte[] bytes_, int offset_, int length_) {
        m_bytes     = bytes_;
        m_offset    = offset_;
        m_length    = length_;
    }

    ///IIxraVoMessage implementation

    public void Assign(IIxraVoMessage msg_) {
        // The cast throws InvalidCastException for any other IIxraVoMessage type; the array and
        // context are shared with the source, not copied.
        IxraVoByteMessage 	src  = (IxraVoByteMessage)msg_;

        m_bytes         = src.m_bytes;
        m_offset        = src.m_offset;
        m_length        = src.m_length;
        m_context       = src.m_context;
    }

    public IIxraVoTransportMessageContext MessageContext {
        get {
            return m_context;
        }

        set {
            m_context  = value;
        }
    }

}
}
