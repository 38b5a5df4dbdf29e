using System.Net.Sockets;

namespace PrireFen.IxraVo
{
}
