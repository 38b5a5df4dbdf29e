namespace PrireFen.IxraVo
{
   /// <summary>
   /// Read-only state. Nothing here sets m_state; only derived classes can.
   /// </summary>
   public class IxraVoStateObjectEventArgs : IxraVoEventArgs
   {

      //
      // Public instance Accessor methods.
      //

      public object State
      {
         get { return m_state; }
      }

      //
      // Protected member data.
      //

      protected object m_state;

   }

}
