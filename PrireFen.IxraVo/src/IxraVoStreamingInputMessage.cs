using System;
using System.IO;

namespace PrireFen.IxraVo {

  /// <summary>
  /// The IxraVoStreamingInputMessage is a general purpose message
  /// wrapper for a IxraVoCompoundStream.
  /// </summary>
  public class IxraVoStreamingInputMessage : IIxraVoMessage {
    protected IIxraVoTransportMessageContext m_context = null;
    protected IxraVoCompoundStream m_stream = null;
    protected bool m_isComplete = false;

    /// <summary>
    /// Constructs a stream containing a <see cref="IxraVoCompoundStream"/>.
    /// </summary>
    public IxraVoStreamingInputMessage () {
      m_stream = new IxraVoCompoundStream ();
    }

    /// <summary>
    /// Returns the stream.
    /// </summary>
    /// <returns>
    /// A stream, actualled a <see cref="IxraVoCompoundStream"/>.
    /// </returns>
    public Stream Stream {
      get {
        return m_stream;
      }
    }

    /// <summary>
    /// Idempotent: a second call never completes the inner stream again.
    /// </summary>
    public void Complete () {
      // Completion and the flag change together under one lock, so IsComplete only reads true
      // after the stream was completed.
      lock ( this ) {
        if ( m_isComplete == false ) {
          m_stream.Complete ();
          m_isComplete = true;
        }
      } // End lock ( this )
    }

    public bool IsComplete {
      get {
        bool isComplete;
        // Read under the same lock as Complete so a reader on another thread sees the current
        // flag.
        lock ( this ) {
          isComplete = m_isComplete;
        }
        return isComplete;
      }
    }

    public void Reset () {
      m_stream.Reset ();
    }

    public void AddBuffer ( IxraVoBoundedBuffer s_ ) {
      m_stream.AddBuffer ( s_ );
    }
    /// <summary>
    /// Assigns an exception.
    /// </summary>
    /// <param name="e_">
    /// The assigned <see cref="System.Exception"/>.
    /// </param>
    public void SetException ( System.Exception e_ ) {
      m_stream.SetException ( e_ );
    }

    /// <summary>
    /// Takes msg_'s stream into this message, as IxraVoStringMessage.Assign does; msg_
    /// must be a IxraVoStreamingInputMessage or the cast throws.
    /// </summary>
    public void Assign ( IIxraVoMessage msg_ ) {
      IxraVoStreamingInputMessage inputMessage
        = ( IxraVoStreamingInputMessage )msg_;
      // Both messages then share one stream; the completion flag and context are not copied.
      m_stream = inputMessage.m_stream;
    }

    /// <summary>
    /// Returns the message's context.
    /// </summary>
    /// <returns>
    /// The messages' context.
    /// </returns>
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
