using System.Net;
using System.Net.Sockets;
using System.Text;
using PrireFen.IxraVo;

namespace IxraVo.Tests
{
    /// <summary>
    /// What the loopback tests share: a free port, reading from the test's own peer, and the text
    /// of a byte message.
    /// </summary>
    static class Loopback
    {
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string ReadFrom(NetworkStream stream_, int count_)
        {
            byte[] buf = new byte[count_];
            int got = 0;
            while (got < count_)
            {
                int n = stream_.Read(buf, got, count_ - got);
                if (n == 0) break;
                got += n;
            }
            return Encoding.ASCII.GetString(buf, 0, got);
        }

        public static string Text(IIxraVoMessage message_)
        {
            byte[] bytes; int offset, length;
            ((IxraVoByteMessage)message_).GetBytes(out bytes, out offset, out length);
            return Encoding.ASCII.GetString(bytes, offset, length);
        }
    }
}
