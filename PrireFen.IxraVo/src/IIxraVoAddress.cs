using System;

namespace PrireFen.IxraVo
{

   //
   // Public Interface Classes.
   //
   
   public interface IIxraVoAddress : ICloneable
   {
      //
      // Public instance accessor.
      //

      IIxraVoEndPoint GetEndPoint(int index_);
      /// <summary>
      /// EndPointCount bounds the index passed to GetEndPoint, so one address may hold several end
      /// points.
      /// </summary>
      int EndPointCount { get; }
   }

}
