using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using PrireFen.IxraVo;
using Xunit;
using static IxraVo.Tests.Loopback;

namespace IxraVo.Tests
{
    /// <summary>
    /// The optional layers of a connection: address lists with fail-over and fail-back, tapping,
    /// the auth layer against a loopback peer, and recording replayed with no network.
    /// </summary>
    public class LayerTests
    {
        const int WAIT = 15000;

        static int PortOf(TcpListener listener_)
        {
            return ((IPEndPoint)listener_.LocalEndpoint).Port;
        }

        static string ReadLine(NetworkStream stream_)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream_.ReadByte()) != -1)
            {
                line.Append((char)b);
                if (b == '\n') break;
            }
            return line.ToString();
        }

        static void Write(NetworkStream stream_, string text_)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text_);
            stream_.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Starts a thread that accepts one client on listener_ and runs body_ on its stream; a
        /// failure there ends the thread and shows as what the peer did not say.
        /// </summary>
        static Thread StartPeer(TcpListener listener_, Action<NetworkStream> body_)
        {
            Thread peer = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener_.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        stream.ReadTimeout = WAIT;
                        body_(stream);
                    }
                }
                catch (Exception)
                {
                }
            });
            peer.IsBackground = true;
            peer.Start();
            return peer;
        }

        // ---------------------------------------------------------------- I5

        [Fact]
        public void FailsOverToTheNextAddressAndFailsBackWhenThePrimaryReturns()
        {
            int primaryPort = FreePort();
            TcpListener secondary = new TcpListener(IPAddress.Loopback, 0);
            secondary.Start();
            TcpListener primary = new TcpListener(IPAddress.Loopback, primaryPort);
            primary.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            // The addresses come from the configuration XML, whatever prefix it uses.
            string xml = "<c:Config xmlns:c='urn:c'><c:TCPAccessPoints>" +
                "<c:AccessPoint><c:Host>127.0.0.1</c:Host><c:Port>" + primaryPort + "</c:Port></c:AccessPoint>" +
                "<c:AccessPoint><c:Host>127.0.0.1</c:Host><c:Port>" + PortOf(secondary) + "</c:Port></c:AccessPoint>" +
                "</c:TCPAccessPoints></c:Config>";
            IxraVoAddressSelector selector = new IxraVoAddressSelector();
            IxraVoAddressListConfigurator.Configure(XmlReader.Create(new StringReader(xml)), selector);
            Assert.Equal(primaryPort, ((IxraVoInetAddress)selector.Primary).Port);
            Assert.Equal(PortOf(secondary), ((IxraVoInetAddress)selector.Secondary).Port);

            IxraVoTCPConnection conn = new IxraVoTCPConnection(IxraVoLoopPoolImpl.Instance(),
                selector.Primary, new IxraVoID("failover"), true);
            conn.BackupAddress = selector.Secondary;
            ManualResetEvent connected = new ManualResetEvent(false);
            conn.OnConnect += (s, a) => connected.Set();

            IxraVoFailBackConnection failBack = new IxraVoFailBackConnection("failback",
                IxraVoLayerUtils.BuildChain(new IxraVoConnectionController(), selector,
                    new IxraVoTCPChannel(), new IxraVoIOStream()));
            ManualResetEvent primaryBack = new ManualResetEvent(false);
            failBack.OnConnect += (s, a) => primaryBack.Set();
            try
            {
                // The primary refuses, so the connection ends up on the secondary.
                conn.AsyncConnect(null);
                Assert.True(connected.WaitOne(WAIT));
                Assert.True(secondary.Server.Poll(WAIT * 1000, SelectMode.SelectRead));
                secondary.AcceptTcpClient().Close();

                // The fail-back connection tries only the primary, and connects once it listens.
                failBack.Start();
                Assert.False(primaryBack.WaitOne(500));
                primary.Start();
                Assert.True(primaryBack.WaitOne(WAIT));
                Assert.Equal(IxraVoConnectionLayerStateEnum.ESTABLISHED, failBack.State);
                Assert.True(primary.Server.Poll(WAIT * 1000, SelectMode.SelectRead));
            }
            finally
            {
                failBack.Stop();
                conn.Close();
                secondary.Stop();
                primary.Stop();
            }
        }

        // ---------------------------------------------------------------- I8

        /// <summary>
        /// The TCP connection with the auth layer between the tap and the TCP channel.
        /// </summary>
        class AuthConnection : IxraVoTCPConnection
        {
            public readonly IxraVoAuthLayer Auth = new IxraVoAuthLayer();

            public AuthConnection(int port_)
                : base(IxraVoLoopPoolImpl.Instance(), new IxraVoInetAddress("127.0.0.1:" + port_), new IxraVoID("auth"), true)
            {
                Auth.AddAuthMechanism(new IxraVoAnonymousAuthMechanism());
            }

            protected override IIxraVoLayer BuildLayers()
            {
                m_rootLayer = IxraVoLayerUtils.BuildAndConfigureChain(m_config, m_connCtrl, m_addrSel,
                    (IIxraVoLayer)m_transport, m_receiver, m_transmitter, m_tap, Auth, m_tcpChannel, m_ioStream);
                m_socket = (IxraVoSocket)m_ioStream.IOPipe;
                return m_rootLayer;
            }
        }

        /// <summary>
        /// The peer's side of the handshake up to the mechanism list; returns the client's answer.
        /// </summary>
        static string PeerHandshake(NetworkStream stream_)
        {
            Write(stream_, "MATE ACCEPT 0.9 1.0\n");
            string select = ReadLine(stream_);
            Write(stream_, "MATE ID server@127.0.0.1 AUTHLIST Kerberos Anonymous\n");
            return select + ReadLine(stream_);
        }

        [Fact]
        public void AuthLayerAnswersWithTheAnonymousTokenBeforeDataFlows()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            AuthConnection conn = new AuthConnection(PortOf(listener));
            ManualResetEvent read = new ManualResetEvent(false);
            string received = null;
            conn.OnRead += (s, a) => { received = Text(a.Message); read.Set(); };
            string answer = null;
            try
            {
                Thread peer = StartPeer(listener, stream =>
                {
                    answer = PeerHandshake(stream);
                    Write(stream, "MATE OK\n");
                    answer += ReadFrom(stream, 5);
                    Write(stream, "data");
                });
                conn.SyncConnect();
                Assert.True(conn.IsConnected);
                IxraVoAuthContext context = conn.Auth.AuthContext;
                Assert.Equal(IxraVoAnonymousAuthMechanism.MECH_NAME, context.AuthMechanism);
                Assert.Equal("server", context.AuthenticationID);

                conn.AsyncSend(Encoding.ASCII.GetBytes("hello"), 5);
                Assert.True(read.WaitOne(WAIT));
                Assert.Equal("data", received);
                Assert.True(peer.Join(WAIT));
                Assert.Equal("MATE SELECT 1.0\nMATE AUTH Anonymous " + IxraVoAuthConstants.USER_NAME + "\nhello", answer);
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void AuthLayerReportsTheRefusal()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            AuthConnection conn = new AuthConnection(PortOf(listener));
            conn.RetryFlag = false;
            ManualResetEvent failed = new ManualResetEvent(false);
            Exception error = null;
            bool connected = false;
            conn.OnConnect += (s, a) => connected = true;
            conn.OnError += (s, a) => { if (a.Error == IxraVoConnectionErrorEnum.CONNECT_FAILED) { error = a.Exception; failed.Set(); } };
            Thread peer = StartPeer(listener, stream =>
            {
                PeerHandshake(stream);
                Write(stream, "MATE FAILURE denied\n");
                ReadFrom(stream, 1);
            });
            try
            {
                conn.AsyncConnect(null);
                Assert.True(failed.WaitOne(WAIT));
                Assert.IsType<IxraVoEstablishException>(error);
                Assert.Contains("denied", error.Message);
                Assert.False(connected);
                Assert.False(conn.IsConnected);
            }
            finally
            {
                conn.Close();
                listener.Stop();
                peer.Join(WAIT);
            }
        }

        [Fact]
        public void AuthLayerTakesASuccessWithoutItsTerminator()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            AuthConnection conn = new AuthConnection(PortOf(listener));
            conn.RetryFlag = false;
            ManualResetEvent connected = new ManualResetEvent(false);
            conn.OnConnect += (s, a) => connected.Set();
            string sent = null;
            Thread peer = StartPeer(listener, stream =>
            {
                PeerHandshake(stream);
                Write(stream, "MATE OK");
                sent = ReadFrom(stream, 5);
            });
            try
            {
                conn.AsyncConnect(null);
                Assert.True(connected.WaitOne(WAIT));
                Assert.True(conn.IsConnected);
                conn.AsyncSend(Encoding.ASCII.GetBytes("hello"), 5);
                Assert.True(peer.Join(WAIT));
                Assert.Equal("hello", sent);
            }
            finally
            {
                conn.Close();
                listener.Stop();
                peer.Join(WAIT);
            }
        }

        // ---------------------------------------------------------------- I9

        /// <summary>
        /// The TCP connection with the recording layer above the tap.
        /// </summary>
        class RecordingConnection : IxraVoTCPConnection
        {
            readonly IxraVoRecordingLayer m_recording;

            public RecordingConnection(int port_, string directory_)
                : base(IxraVoLoopPoolImpl.Instance(), new IxraVoInetAddress("127.0.0.1:" + port_), new IxraVoID("rec"), true)
            {
                m_recording = new IxraVoRecordingLayer(directory_);
            }

            protected override IIxraVoLayer BuildLayers()
            {
                m_rootLayer = IxraVoLayerUtils.BuildAndConfigureChain(m_config, m_connCtrl, m_addrSel,
                    (IIxraVoLayer)m_transport, m_receiver, m_transmitter, m_recording, m_tap, m_tcpChannel, m_ioStream);
                m_socket = (IxraVoSocket)m_ioStream.IOPipe;
                return m_rootLayer;
            }
        }

        /// <summary>
        /// The same connection with the offline channel in place of the TCP channel, over one end
        /// of a bidirectional pipe.
        /// </summary>
        class OfflineConnection : IxraVoTCPConnection
        {
            readonly IxraVoOfflineChannel m_offline = new IxraVoOfflineChannel();

            public OfflineConnection(IIxraVoIOPipe pipe_)
                : base(IxraVoLoopPoolImpl.Instance(), null, new IxraVoID("offline"), true)
            {
                m_config.IOPipe = pipe_;
            }

            protected override IIxraVoLayer BuildLayers()
            {
                m_rootLayer = IxraVoLayerUtils.BuildAndConfigureChain(m_config, m_connCtrl, m_addrSel,
                    (IIxraVoLayer)m_transport, m_receiver, m_transmitter, m_tap, m_offline, m_ioStream);
                return m_rootLayer;
            }
        }

        /// <summary>
        /// Sends text_ on conn_ and returns the text of the next read.
        /// </summary>
        static string SendAndRead(IxraVoTCPConnection conn_, string text_)
        {
            string received = null;
            ManualResetEvent read = new ManualResetEvent(false);
            conn_.OnRead += (s, a) => { received = Text(a.Message); read.Set(); };
            conn_.AsyncSend(Encoding.ASCII.GetBytes(text_), text_.Length);
            Assert.True(read.WaitOne(WAIT));
            return received;
        }

        [Fact]
        public void RecordedTrafficIsPlayedBackWithNoNetwork()
        {
            string directory = Path.Combine(Path.GetTempPath(), "ixravo-rec-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(directory);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            RecordingConnection recording = new RecordingConnection(PortOf(listener), directory);
            try
            {
                Thread peer = StartPeer(listener, stream =>
                {
                    if (ReadFrom(stream, 5) == "hello") Write(stream, "world");
                    ReadFrom(stream, 1);
                });
                recording.SyncConnect();
                Assert.Equal("world", SendAndRead(recording, "hello"));
                recording.Close();
                Assert.True(peer.Join(WAIT));
                Assert.True(File.Exists(directory + "rec.0.xml"));

                // The playback layer sits on the far end of the pipe and answers as the peer did.
                IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
                pipe.OtherPipe.ID = new IxraVoID("rec.0");
                IxraVoLayerConfig config = new IxraVoLayerConfig();
                config.IOPipe = pipe.OtherPipe;
                IxraVoLayerUtils.BuildAndConfigureChain(config, new IxraVoPlaybackLayer(directory));

                OfflineConnection offline = new OfflineConnection(pipe);
                try
                {
                    offline.SyncConnect();
                    Assert.True(offline.IsConnected);
                    Assert.Equal("world", SendAndRead(offline, "hello"));
                }
                finally
                {
                    offline.Close();
                }
            }
            finally
            {
                recording.Close();
                listener.Stop();
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// An offline peer that answers each message in upper case.
        /// </summary>
        class UpperCasePeer : IIxraVoOfflineConnection
        {
            public event IxraVoOfflineResponseDelegate OnData;
            public event IxraVoVoidVoidDelegate OnDisconnect;

            public IIxraVoOfflineConnection CreateNew() { return new UpperCasePeer(); }

            public void DataToConnection(byte[] data_, int offset_, int size_)
            {
                byte[] reply = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(data_, offset_, size_).ToUpperInvariant());
                OnData(reply, 0, reply.Length);
            }

            public void Close() { OnDisconnect(); }
        }

        [Fact]
        public void OfflineConnectionLayerRelaysToItsPeer()
        {
            IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
            IxraVoLayerConfig config = new IxraVoLayerConfig();
            config.IOPipe = pipe.OtherPipe;
            IxraVoLayerUtils.BuildAndConfigureChain(config, new IxraVoSimpleOffLineConnectionLayer(new UpperCasePeer()));

            OfflineConnection offline = new OfflineConnection(pipe);
            ManualResetEvent connected = new ManualResetEvent(false);
            offline.OnConnect += (s, a) => connected.Set();
            try
            {
                offline.AsyncConnect(null);
                Assert.True(connected.WaitOne(WAIT));
                Assert.Equal("PING", SendAndRead(offline, "ping"));
            }
            finally
            {
                offline.Close();
            }
        }

        /// <summary>
        /// Stands as the playback handler or the offline peer and keeps the sizes of the first
        /// sends it is given; Ended is set by a send of 0 bytes.
        /// </summary>
        class SendSizes : IIxraVoPlaybackHandler, IIxraVoOfflineConnection
        {
            public readonly List<int> Sizes = new List<int>();
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public event IxraVoOfflineResponseDelegate OnData;
            public event IxraVoVoidVoidDelegate OnDisconnect;

            void Add(int size_)
            {
                lock (Sizes) { if (Sizes.Count < 3) Sizes.Add(size_); }
                if (size_ == 0) Ended.Set();
            }

            public void Init(IIxraVoTestDataStream testStream_) { }
            public void DataFromTestToRemoteEndPoint(IxraVoBuffer testData_) { Add(testData_.Size); }
            public IIxraVoOfflineConnection CreateNew() { return new SendSizes(); }
            public void DataToConnection(byte[] data_, int offset_, int size_) { Add(size_); }
            public void Close() { }
        }

        /// <summary>
        /// Writes "ping" into the layer's end of pipe_, then completes that end; the layer must
        /// pass on the 4 bytes and then the end once, and read no more.
        /// </summary>
        static void AssertReadingStopsAtTheEnd(IxraVoBidirectionalPipe pipe_, SendSizes sizes_)
        {
            pipe_.Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
            pipe_.OtherPipe.Complete();
            Assert.True(sizes_.Ended.WaitOne(WAIT));
            Thread.Sleep(500);
            lock (sizes_.Sizes) Assert.Equal(new[] { 4, 0 }, sizes_.Sizes);
        }

        [Fact]
        public void PlaybackAndOfflineLayersStopReadingWhenTheTestCompletesItsSide()
        {
            string directory = Path.Combine(Path.GetTempPath(), "ixravo-end-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(directory);
            try
            {
                using (FileStream file = File.Create(directory + "end.xml"))
                    new System.Xml.Serialization.XmlSerializer(typeof(IxraVoRecordingLayer.DataItem[])).Serialize(file,
                        new IxraVoRecordingLayer.DataItem[] { new IxraVoRecordingLayer.DataToServer(Encoding.ASCII.GetBytes("ping")) });
                IxraVoBidirectionalPipe pipe = new IxraVoBidirectionalPipe();
                pipe.OtherPipe.ID = new IxraVoID("end");
                IxraVoLayerConfig config = new IxraVoLayerConfig();
                config.IOPipe = pipe.OtherPipe;
                SendSizes handler = new SendSizes();
                IxraVoLayerUtils.BuildAndConfigureChain(config, new IxraVoPlaybackLayer(directory, handler));
                AssertReadingStopsAtTheEnd(pipe, handler);
            }
            finally
            {
                Directory.Delete(directory, true);
            }

            IxraVoBidirectionalPipe offlinePipe = new IxraVoBidirectionalPipe();
            IxraVoLayerConfig offlineConfig = new IxraVoLayerConfig();
            offlineConfig.IOPipe = offlinePipe.OtherPipe;
            SendSizes peer = new SendSizes();
            IxraVoLayerUtils.BuildAndConfigureChain(offlineConfig, new IxraVoSimpleOffLineConnectionLayer(peer));
            AssertReadingStopsAtTheEnd(offlinePipe, peer);
        }

        // ---------------------------------------------------------------- I10

        [Fact]
        public void TappingReportsEachWriteAndRead()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = new IxraVoTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + PortOf(listener)), new IxraVoID("tap"), true);
            List<IxraVoTapEventArgs> taps = new List<IxraVoTapEventArgs>();
            ManualResetEvent both = new ManualResetEvent(false);
            conn.OnTap += (s, a) => { lock (taps) { taps.Add(a); if (taps.Count == 2) both.Set(); } };
            conn.Tapping = true;
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    stream.ReadTimeout = WAIT;
                    conn.AsyncSend(Encoding.ASCII.GetBytes("hello"), 5);
                    Assert.Equal("hello", ReadFrom(stream, 5));
                    Write(stream, "world");
                    Assert.True(both.WaitOne(WAIT));
                    conn.Close();
                }
                lock (taps)
                {
                    Assert.False(taps[0].Read);
                    Assert.Equal("hello", Text(taps[0].Data));
                    Assert.True(taps[1].Read);
                    Assert.Equal("world", Text(taps[1].Data));
                    Assert.Equal(PortOf(listener), ((IxraVoInetAddress)taps[1].RemoteAddress).Port);
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }
    }
}
