/*
 * Disconnect event data; the ID and state pass unchanged to the base.
 */
using System.Net.Sockets;

namespace PrireFen.IxraVo {
  public class IxraVoDisconnectEventArgs
  : IxraVoStateObjectEventArgs {

    public IxraVoDisconnectEventArgs ( IxraVoID id_, object state_  )
      : base ( id_, state_ ) {}

  }
}
