namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //
   
   public interface IIxraVoAuthenticator
   {
      //
      // Public instance methods.
      //
      
      void AddAuthMechanism(IIxraVoAuthMechanism authMech_);

      /// <summary>
      /// Mechanisms are added and removed by instance. AuthContext has only a getter.
      /// </summary>
      void RemoveAuthMechanism(IIxraVoAuthMechanism authMech_);
      
      //
      // Public instance properties.
      //

      IxraVoAuthContext AuthContext { get; }
      
   }

}
