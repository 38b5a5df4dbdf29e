/*
 * Exposes a readable user name and a write-only password.
 */
namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //

   public interface IIxraVoAuthenticationContext
   {

      string UserName { get; set; }
      string Password { set; }

   }

}
