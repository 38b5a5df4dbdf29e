namespace PrireFen.IxraVo
{
   /// <summary>
   /// Read-only state, set once by the constructor.
   /// </summary>
   public class IxraVoStateObjectEventArgs : IxraVoEventArgs
   {

      public IxraVoStateObjectEventArgs(IxraVoID id_, object state_) : base(id_)
      {
         m_state = state_;
      }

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
