/*
 * Describes a store for one byte range, given as array, offset and length, that can be read out or
 * supplied through two setters.
 */
namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //

   public interface IIxraVoByteStore
   {

      //
      // Public instance methods.
      //

      void GetBytes(out byte[] bytes_, out int offset_, out int length_);
      void SetBytes(byte[] bytes_, int offset_, int length_);
      void AdoptBytes(byte[] bytes_, int offset_, int length_);

   }

}
