/*
 * A plain IPv4 TCP stream socket typed as IIxraVoSocket.
 */
using System.Net.Sockets;

namespace PrireFen.IxraVo {
    public class IxraVoTCPSocket : Socket, IIxraVoSocket { 
        public IxraVoTCPSocket() : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { 
        }
    }
}
