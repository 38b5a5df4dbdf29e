/*
 * Immutable record of one authentication result: IDs, mechanism name and a native credential
 * handle, set once by the constructor and exposed read-only.
 */
using System;


using PrireFen.Tools;

namespace PrireFen.IxraVo {
  public class IxraVoAuthContext {
    protected string    m_authID;
    protected string    m_authzID;
    protected string    m_authMech;
    /// <summary>
    /// Stored exactly as given; this class never checks or frees it.
    /// </summary>
    protected IntPtr    m_credHandle;
    
    public IxraVoAuthContext ( string authID_, string authzID_, string authMech_, IntPtr credHandle_ ) {
      m_authID = authID_;
      m_authzID = authzID_;
      m_authMech = authMech_;
      m_credHandle = credHandle_;
    }

    public string AuthenticationID {
      get {
        return m_authID;
      }
    }

    public string AuthorizationID {
      get {
        return m_authzID;
      }
    }

    public string AuthMechanism {
      get {
        return m_authMech;
      }
    }

    public IntPtr CredentialHandle {
      get {
        return m_credHandle;
      }
    }
  }
}
