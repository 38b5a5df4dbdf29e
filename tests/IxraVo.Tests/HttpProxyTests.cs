using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PrireFen.IxraVo;
using Xunit;
using static IxraVo.Tests.Loopback;

namespace IxraVo.Tests
{
    /// <summary>
    /// IxraVoTCPConnection with an IxraVoHttpProxy set, through a small loopback CONNECT proxy to
    /// a loopback end point.
    /// </summary>
    public class HttpProxyTests
    {
        const int WAIT = 10000;

        /// <summary>
        /// Reads one CONNECT request; answers it with reply_, and on a 2xx tunnels bytes both
        /// ways to the host:port asked for, or closes when that cannot be reached.
        /// </summary>
        sealed class ConnectProxy : IDisposable
        {
            readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            readonly string m_reply;
            public string Request;
            public readonly ManualResetEvent Asked = new ManualResetEvent(false);
            public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

            public ConnectProxy(string reply_)
            {
                m_reply = reply_;
                m_listener.Start();
                Thread t = new Thread(Run);
                t.IsBackground = true;
                t.Start();
            }

            void Run()
            {
                try
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    {
                        NetworkStream cs = client.GetStream();
                        string head = "";
                        while (!head.EndsWith("\r\n\r\n"))
                        {
                            int b = cs.ReadByte();
                            if (b < 0) return;
                            head += (char)b;
                        }
                        Request = head;
                        Asked.Set();
                        byte[] reply = Encoding.ASCII.GetBytes(m_reply);
                        string[] target = head.Split(' ')[1].Split(':');
                        TcpClient server = null;
                        try
                        {
                            if (m_reply.StartsWith("HTTP/1.0 2"))
                                server = new TcpClient(target[0], int.Parse(target[1]));
                        }
                        catch (SocketException) { }
                        cs.Write(reply, 0, reply.Length);
                        // A refusal, or an end point it could not reach: the tunnel closes.
                        if (server == null)
                            return;
                        using (server)
                        {
                            NetworkStream ss = server.GetStream();
                            Thread up = new Thread(() => { try { cs.CopyTo(ss); } catch (Exception) { } });
                            up.IsBackground = true;
                            up.Start();
                            try { ss.CopyTo(cs); } catch (Exception) { }
                        }
                    }
                }
                catch (Exception) { }
            }

            public void Dispose()
            {
                m_listener.Stop();
            }
        }

        static IxraVoTCPConnection NewConnection(int endPointPort_, int proxyPort_)
        {
            IxraVoTCPConnection conn = new IxraVoTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + endPointPort_), new IxraVoID("proxied"), true);
            conn.Proxy = new IxraVoHttpProxy(new IxraVoInetAddress("127.0.0.1:" + proxyPort_));
            return conn;
        }

        /// <summary>Connects with connect_, then sends "hello" and reads "world" through the tunnel.</summary>
        static void ExchangeThroughProxy(Action<IxraVoTCPConnection> connect_)
        {
            TcpListener endPoint = new TcpListener(IPAddress.Loopback, 0);
            endPoint.Start();
            int port = ((IPEndPoint)endPoint.LocalEndpoint).Port;
            using (ConnectProxy proxy = new ConnectProxy("HTTP/1.0 200 Connection established\r\n\r\n"))
            {
                IxraVoTCPConnection conn = NewConnection(port, proxy.Port);
                ManualResetEvent connected = new ManualResetEvent(false);
                ManualResetEvent read = new ManualResetEvent(false);
                StringBuilder received = new StringBuilder();
                conn.OnConnect += (s, a) => connected.Set();
                conn.OnRead += (s, a) => { lock (received) { received.Append(Text(a.Message)); if (received.ToString() == "world") read.Set(); } };
                try
                {
                    connect_(conn);
                    Assert.True(connected.WaitOne(WAIT));
                    Assert.True(conn.IsConnected);
                    Assert.StartsWith("CONNECT 127.0.0.1:" + port + " HTTP/1.0\r\n", proxy.Request);

                    using (TcpClient peer = endPoint.AcceptTcpClient())
                    {
                        NetworkStream stream = peer.GetStream();
                        stream.ReadTimeout = WAIT;
                        conn.AsyncSend(Encoding.ASCII.GetBytes("hello"), 5);
                        Assert.Equal("hello", ReadFrom(stream, 5));

                        byte[] world = Encoding.ASCII.GetBytes("world");
                        stream.Write(world, 0, world.Length);
                        Assert.True(read.WaitOne(WAIT));
                    }
                }
                finally
                {
                    conn.Close();
                    endPoint.Stop();
                }
            }
        }

        [Fact]
        public void SyncConnectTunnelsBytesToTheEndPoint()
        {
            ExchangeThroughProxy(conn => conn.SyncConnect());
        }

        [Fact]
        public void AsyncConnectTunnelsBytesToTheEndPoint()
        {
            ExchangeThroughProxy(conn => conn.AsyncConnect(null));
        }

        [Fact]
        public void EndPointThatSpeaksFirstIsReachedThroughTheTunnel()
        {
            TcpListener endPoint = new TcpListener(IPAddress.Loopback, 0);
            endPoint.Start();
            // The end point greets a little after the proxy's reply, as a server that speaks first.
            Thread greeter = new Thread(() =>
            {
                try
                {
                    using (TcpClient peer = endPoint.AcceptTcpClient())
                    {
                        NetworkStream stream = peer.GetStream();
                        stream.ReadTimeout = WAIT;
                        Thread.Sleep(200);
                        byte[] welcome = Encoding.ASCII.GetBytes("welcome");
                        stream.Write(welcome, 0, welcome.Length);
                        stream.ReadByte();
                    }
                }
                catch (Exception) { }
            });
            greeter.IsBackground = true;
            greeter.Start();
            using (ConnectProxy proxy = new ConnectProxy("HTTP/1.0 200 Connection established\r\n\r\n"))
            {
                IxraVoTCPConnection conn = NewConnection(((IPEndPoint)endPoint.LocalEndpoint).Port, proxy.Port);
                ManualResetEvent read = new ManualResetEvent(false);
                string received = null;
                conn.OnRead += (s, a) => { received = Text(a.Message); read.Set(); };
                try
                {
                    conn.SyncConnect();
                    Assert.True(read.WaitOne(WAIT));
                    Assert.Equal("welcome", received);
                }
                finally
                {
                    conn.Close();
                    endPoint.Stop();
                    greeter.Join(WAIT);
                }
            }
        }

        /// <summary>
        /// SyncConnect through a proxy that answers proxyReply_ fails with an establish error;
        /// gives its message.
        /// </summary>
        static string SyncConnectFailure(int endPointPort_, string proxyReply_)
        {
            using (ConnectProxy proxy = new ConnectProxy(proxyReply_))
            {
                IxraVoTCPConnection conn = NewConnection(endPointPort_, proxy.Port);
                try
                {
                    IxraVoConnectionException e = Assert.Throws<IxraVoConnectionException>(() => conn.SyncConnect());
                    Assert.IsType<IxraVoEstablishException>(e.InnerException);
                    Assert.False(conn.IsConnected);
                    return e.InnerException.Message;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [Fact]
        public void RefusedConnectFailsTheSyncConnect()
        {
            Assert.Contains("403", SyncConnectFailure(1, "HTTP/1.0 403 Forbidden\r\n\r\n"));
        }

        [Fact]
        public void TunnelClosedAfterTheReplyFailsTheConnect()
        {
            Assert.Contains("could not connect to remote end point",
                SyncConnectFailure(FreePort(), "HTTP/1.0 200 Connection established\r\n\r\n"));
        }

        [Theory]
        [InlineData("HTTP/1.0 403 Forbidden\r\n\r\n")]
        [InlineData("HTTP/\r\n\r\n")]
        public void RefusedConnectFailsTheAsyncConnect(string reply_)
        {
            using (ConnectProxy proxy = new ConnectProxy(reply_))
            {
                IxraVoTCPConnection conn = NewConnection(1, proxy.Port);
                ManualResetEvent failed = new ManualResetEvent(false);
                bool connected = false;
                conn.OnConnect += (s, a) => connected = true;
                conn.OnError += (s, a) => { if (a.Error == IxraVoConnectionErrorEnum.CONNECT_FAILED) failed.Set(); };
                try
                {
                    conn.AsyncConnect(null);
                    Assert.True(failed.WaitOne(WAIT));
                    Assert.True(proxy.Asked.WaitOne(WAIT));
                    Assert.False(connected);
                    Assert.False(conn.IsConnected);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
