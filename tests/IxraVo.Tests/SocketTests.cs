using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PrireFen.IxraVo;
using Xunit;

namespace IxraVo.Tests
{
    /// <summary>
    /// IxraVoSocket on loopback, against the test's own listener.
    /// </summary>
    public class SocketTests
    {
        const int WAIT = 10000;

        [Fact]
        public void ClosingTheSocketFailsTheReadItHasPending()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoSocket socket = new IxraVoSocket();
            try
            {
                socket.SyncConnect(new IxraVoTCPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port), WAIT);
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    ManualResetEvent called = new ManualResetEvent(false);
                    IAsyncResult read = socket.BeginRead(new byte[10], 0, 10, r => called.Set(), null);
                    socket.Close();
                    Assert.True(called.WaitOne(WAIT));
                    Assert.Throws<IxraVoBrokenPipeException>(() => socket.EndRead(read));
                }
            }
            finally
            {
                socket.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void AHostNameBeginningWithADigitIsResolvedAsAName()
        {
            // The name does not exist, so the lookup fails; it is not taken for an IP address.
            Assert.Throws<SocketException>(() => new IxraVoInetAddress("1host.invalid:80"));
            Assert.Throws<SocketException>(() => new IxraVoInetAddress("2host.invalid:80"));
        }
    }
}
