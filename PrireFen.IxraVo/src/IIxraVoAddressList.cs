namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //

   public interface IIxraVoAddressList
   {

      //
      // Public instance methods.
      //

      void SetAddress(int index_, IIxraVoAddress address_);
      IIxraVoAddress GetAddress(int index_);
      void Clear();

      //
      // Public instance properties.
      //

      IIxraVoAddress Primary { get; set; }
      /// <summary>
      /// Primary and Secondary sit beside the indexed slots set through SetAddress and GetAddress.
      /// </summary>
      IIxraVoAddress Secondary { get; set; }

   }

}
