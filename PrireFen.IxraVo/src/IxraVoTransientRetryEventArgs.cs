namespace PrireFen.IxraVo
{
	public class IxraVoTransientRetryEventArgs : IxraVoEventArgs {

		public IxraVoTransientRetryEventArgs(IxraVoID id_) : base(id_) {}
	}
}
