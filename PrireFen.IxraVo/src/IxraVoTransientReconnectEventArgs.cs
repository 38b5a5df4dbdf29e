/*
 * Event data that carries only an ID, passed unchanged to IxraVoEventArgs.
 */
namespace PrireFen.IxraVo
{
	public class IxraVoTransientReconnectEventArgs : IxraVoEventArgs {

		public IxraVoTransientReconnectEventArgs(IxraVoID id_) : base(id_) {}
	}
}
