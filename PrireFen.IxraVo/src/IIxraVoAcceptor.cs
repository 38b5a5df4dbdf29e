namespace PrireFen.IxraVo 
{
   //
   // Public Interface Classes.
   //

   public interface IIxraVoAcceptor
   {

      //
      // Public instance methods.
      //

      void Start();
      void Stop();

      //
      // Public events.
      //

      event IxraVoAcceptDelegate OnAccept;
      /// <summary>
      /// Successful accepts and accept failures are reported on separate events.
      /// </summary>
      event IxraVoAcceptErrorDelegate OnAcceptError;

   }

}
