namespace PrireFen.IxraVo
{
   //
   // Public Interface Classes.
   //
   
   public interface IIxraVoAdminManager
   {
      void AddAdminCommand(
         string commandName_,
         IxraVoAdminDelegate adminDelegate_,
         string usageString_,
         string detailString_);

      /// <summary>
      /// Commands are added and removed by name. Connections can be removed by instance or by
      /// IxraVoID.
      /// </summary>
      void RemoveAdminCommand(string commandName_);

      void AddConnection(IIxraVoConnection con_);

      void RemoveConnection(IIxraVoConnection con_);

      void RemoveConnection(IxraVoID id_);
   }

}
