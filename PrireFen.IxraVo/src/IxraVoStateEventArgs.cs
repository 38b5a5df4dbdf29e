namespace PrireFen.IxraVo
{
   /// <summary>
   /// Carries a connection state. The State property hides any inherited member of that name, so
   /// code reading through a IxraVoEventArgs reference does not reach it.
   /// </summary>
   public class IxraVoStateEventArgs : IxraVoEventArgs
   {

      public IxraVoStateEventArgs(IxraVoID id_, IxraVoConnectionStateEnum state_) : base(id_)
      {
         m_state = state_;
      }

      //
      // Public instance accessor and mutator methods.
      //
      
      new public IxraVoConnectionStateEnum State
      {
         get { return m_state; }
         set { m_state = value; }
      }

      //
      // Public instance member data.
      //

      public IxraVoConnectionStateEnum m_state;

   }

}
