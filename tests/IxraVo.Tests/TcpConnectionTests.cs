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
    /// The client connection the program runs on: IxraVoTCPConnection on the pool loop against a
    /// loopback TcpListener.
    /// </summary>
    public class TcpConnectionTests
    {
        const int WAIT = 10000;

        static IxraVoTCPConnection NewConnection(int port_, bool read_)
        {
            return new IxraVoTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + port_), new IxraVoID("test"), read_);
        }

        [Fact]
        public void ConnectsSendsReadsAndReportsThePeerClosing()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(((IPEndPoint)listener.LocalEndpoint).Port, true);
            ManualResetEvent connected = new ManualResetEvent(false);
            ManualResetEvent disconnected = new ManualResetEvent(false);
            ManualResetEvent sent = new ManualResetEvent(false);
            ManualResetEvent read = new ManualResetEvent(false);
            StringBuilder received = new StringBuilder();
            conn.OnConnect += (s, a) => connected.Set();
            conn.OnDisconnect += (s, a) => disconnected.Set();
            conn.OnSendDone += (s, a) => { if (a.Sent == 5) sent.Set(); };
            conn.OnRead += (s, a) => { lock (received) { received.Append(Text(a.Message)); if (received.ToString() == "world") read.Set(); } };
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    stream.ReadTimeout = WAIT;
                    Assert.True(connected.WaitOne(WAIT));
                    Assert.True(conn.IsConnected);

                    conn.AsyncSend(Encoding.ASCII.GetBytes("hello"), 5);
                    Assert.Equal("hello", ReadFrom(stream, 5));
                    Assert.True(sent.WaitOne(WAIT));

                    byte[] world = Encoding.ASCII.GetBytes("world");
                    stream.Write(world, 0, world.Length);
                    Assert.True(read.WaitOne(WAIT));

                    // Nobody to reconnect to once the peer is gone.
                    listener.Stop();
                }
                Assert.True(disconnected.WaitOne(WAIT));
                Assert.False(conn.IsConnected);
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void ThirtyDropsInARowEachReportDisconnectRetryConnectAndReadAgain()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(((IPEndPoint)listener.LocalEndpoint).Port, true);
            StringBuilder log = new StringBuilder();
            conn.OnDisconnect += (s, a) => { lock (log) log.Append("D"); };
            conn.OnRetry += (s, a) => { lock (log) log.Append("R"); };
            conn.OnConnect += (s, a) => { lock (log) log.Append("C"); };
            conn.OnRead += (s, a) => { lock (log) log.Append(Text(a.Message) + ";"); };
            Func<string> logged = () => { lock (log) return log.ToString(); };
            TcpClient peer = null;
            try
            {
                conn.SyncConnect();
                peer = listener.AcceptTcpClient();
                string expected = "C";
                for (int i = 1; i <= 30; i++)
                {
                    peer.Close();
                    Assert.True(listener.Server.Poll(WAIT * 1000, SelectMode.SelectRead), "no reconnect after drop " + i);
                    peer = listener.AcceptTcpClient();
                    byte[] ping = Encoding.ASCII.GetBytes("ping " + i);
                    peer.GetStream().Write(ping, 0, ping.Length);
                    expected += "DRCping " + i + ";";
                    SpinWait.SpinUntil(() => logged() == expected, WAIT);
                    Assert.Equal(expected, logged());
                    Assert.Equal(IxraVoConnectionStateEnum.ESTABLISHED, conn.State);
                }
            }
            finally
            {
                conn.Close();
                if (peer != null) peer.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void APeerDropDuringALargeSendFailsThatSendAndLaterSendsGoOut()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(((IPEndPoint)listener.LocalEndpoint).Port, true);
            AutoResetEvent connected = new AutoResetEvent(false);
            AutoResetEvent failed = new AutoResetEvent(false);
            Exception error = null;
            conn.OnConnect += (s, a) => connected.Set();
            conn.OnError += (s, a) => { if (a.Error == IxraVoConnectionErrorEnum.WRITE_ERROR) { error = a.Exception; failed.Set(); } };
            byte[] big = new byte[32 << 20];
            try
            {
                conn.SyncConnect();
                for (int i = 0; i < 16; i++)
                {
                    Assert.True(listener.Server.Poll(WAIT * 1000, SelectMode.SelectRead));
                    using (TcpClient peer = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = peer.GetStream();
                        stream.ReadTimeout = WAIT;
                        Assert.True(connected.WaitOne(WAIT));
                        conn.AsyncSend(Encoding.ASCII.GetBytes("ok"), 2);
                        Assert.Equal("ok", ReadFrom(stream, 2));
                        // The large send is under way when the peer drops with its bytes unread.
                        conn.AsyncSend(big, big.Length);
                        Assert.Equal(1, ReadFrom(stream, 1).Length);
                    }
                    Assert.True(failed.WaitOne(WAIT), "the send cut by drop " + (i + 1) + " never completed");
                    Assert.IsType<IxraVoBrokenPipeException>(error);
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void WithReadingOnABadFrameIsReportedAsAReadError()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoStringTCPConnection conn = new IxraVoStringTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new IxraVoID("test"), true);
            ManualResetEvent failed = new ManualResetEvent(false);
            Exception error = null;
            conn.OnError += (s, a) => { if (a.Error == IxraVoConnectionErrorEnum.READ_ERROR) { error = a.Exception; failed.Set(); } };
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    // A string frame whose length prefix is 0.
                    peer.GetStream().Write(new byte[4], 0, 4);
                    Assert.True(failed.WaitOne(WAIT));
                    Assert.IsType<IxraVoProtocolException>(error);
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void WithNobodyListeningItRetriesAndNeverConnects()
        {
            IxraVoTCPConnection conn = NewConnection(FreePort(), true);
            ManualResetEvent retried = new ManualResetEvent(false);
            ManualResetEvent failed = new ManualResetEvent(false);
            bool connected = false;
            conn.OnConnect += (s, a) => connected = true;
            conn.OnRetry += (s, a) => retried.Set();
            conn.OnError += (s, a) => { if (a.Error == IxraVoConnectionErrorEnum.CONNECT_FAILED) failed.Set(); };
            try
            {
                conn.AsyncConnect(null);
                Assert.True(failed.WaitOne(WAIT));
                Assert.True(retried.WaitOne(WAIT));
                Assert.False(connected);
                Assert.False(conn.IsConnected);
                Assert.Throws<IxraVoInvalidOperationException>(() => conn.AsyncSend(new byte[1], 1));
            }
            finally
            {
                conn.Close();
            }
        }

        [Fact]
        public void SyncConnectToNobodyThrows()
        {
            IxraVoTCPConnection conn = NewConnection(FreePort(), true);
            try
            {
                Assert.Throws<IxraVoConnectionException>(() => conn.SyncConnect());
                Assert.False(conn.IsConnected);
            }
            finally
            {
                conn.Close();
            }
        }

        [Fact]
        public void WithReadingDisabledBytesWaitForSyncRead()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(((IPEndPoint)listener.LocalEndpoint).Port, false);
            bool readEvent = false;
            conn.OnRead += (s, a) => readEvent = true;
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    byte[] abc = Encoding.ASCII.GetBytes("abc");
                    peer.GetStream().Write(abc, 0, abc.Length);

                    IxraVoByteMessage message = new IxraVoByteMessage();
                    Assert.Equal(3, conn.SyncRead(message, WAIT));
                    Assert.Equal("abc", Text(message));
                    Assert.False(readEvent);
                    Assert.Throws<IxraVoInvalidOperationException>(() => { conn.EnableReading(); conn.SyncRead(new IxraVoByteMessage(), WAIT); });
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        class Client : IxraVoAbstractClient
        {
            IxraVoTCPConnection m_conn;
            public Client(IxraVoTCPConnection conn_) { m_conn = conn_; }
            protected override IxraVoAbstractLayersConnectionAdapter Connection { get { return m_conn; } }
        }

        [Fact]
        public void AbstractClientForwardsToTheConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Client client = new Client(NewConnection(((IPEndPoint)listener.LocalEndpoint).Port, true));
            ManualResetEvent connected = new ManualResetEvent(false);
            client.OnConnect += (s, a) => connected.Set();
            try
            {
                client.SyncConnect();
                Assert.True(connected.WaitOne(WAIT));
                Assert.True(client.IsConnected);
                Assert.Equal(IxraVoConnectionStateEnum.ESTABLISHED, client.State);
                client.Close();
                Assert.False(client.IsConnected);
            }
            finally
            {
                client.Close();
                listener.Stop();
            }
        }
    }
}
