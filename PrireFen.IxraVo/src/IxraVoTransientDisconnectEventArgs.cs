namespace PrireFen.IxraVo
{
	public class IxraVoTransientDisconnectEventArgs : IxraVoEventArgs {

		public IxraVoTransientDisconnectEventArgs(IxraVoID id_) : base(id_) {}
	}
}
