namespace PrireFen.IxraVo
{
	public class IxraVoRetryEventArgs : IxraVoEventArgs {

		public IxraVoRetryEventArgs(IxraVoID id_) : base(id_) {}
	}
}
