namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //

   public interface IIxraVoAuthMechanism
   {

      //
      // Public instance accessor methods.
      //

      string Name { get; }
      /// <summary>
      /// EncodeToken and DecodeToken convert between a token and its string form under this
      /// mechanism's Name.
      /// </summary>
      string EncodeToken(IxraVoAuthToken token_);
      IxraVoAuthToken DecodeToken(string token_);
      IxraVoAbstractAuthSession CreateAuthSession();

      //
      // Public instance accessor/mutator properties.
      //

      IIxraVoAuthProperties AuthProperties { get; set; }
   }

}
