/*
 * Anonymous authentication session whose InitiateSession succeeds in one step. It ignores
 * authToken_, answers with a token built from IxraVoAuthConstants.USER_NAME, and records an auth
 * context that passes PeerUserID as both of its first two arguments under the anonymous mechanism
 * name.
 */
namespace PrireFen.IxraVo {

  public class			IxraVoAnonymousAuthSession 
                  : IxraVoAbstractAuthSession {
		
      #region Construction
      public              IxraVoAnonymousAuthSession() {
      
      }
      #endregion Construction

      #region Methods

      /// <summary>
      /// There is no failure path, so errorMsg_ is always null and the result is always true.
      /// </summary>
      public override bool	InitiateSession(	IxraVoAuthToken authToken_,
                                              out IxraVoAuthToken outputToken_,
                                              out string errorMsg_) {

        outputToken_ = new IxraVoAuthToken(IxraVoAuthConstants.USER_NAME);

        m_authContext 
          = new IxraVoAuthContext(PeerUserID, 
                                    PeerUserID,
                                    IxraVoAnonymousAuthMechanism.MECH_NAME,
                                    System.IntPtr.Zero);
        errorMsg_ = null;

        return true;

      }
      #endregion Methods
	}
}
