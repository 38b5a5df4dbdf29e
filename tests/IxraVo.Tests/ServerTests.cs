using System;
using System.Collections;
using System.Collections.Concurrent;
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
    /// IxraVoServer with an IxraVoTCPAcceptor on loopback, and the string protocol on both sides.
    /// </summary>
    public class ServerTests
    {
        const int WAIT = 10000;

        static IxraVoServer NewServer(int port_, IIxraVoLayer exemplar_)
        {
            IIxraVoLoop loop = IxraVoLoopPoolImpl.Instance();
            return new IxraVoServer(loop, new IxraVoID("server"),
                new IxraVoTCPAcceptor(new IxraVoID("acceptor"), loop, new IxraVoInetAddress("127.0.0.1:" + port_)),
                new IxraVoSimpleUserContextFactory(), new IxraVoBasicServerPolicyFactory(loop, exemplar_));
        }

        static IIxraVoLayer StringChain()
        {
            IxraVoStringProtocol protocol = new IxraVoStringProtocol();
            return IxraVoLayerUtils.BuildChain(new IxraVoMessageTransport(), new IxraVoMessageReceiver(protocol),
                new IxraVoMessageTransmitter(protocol), new IxraVoTCPChannel(), new IxraVoIOStream());
        }

        [Fact]
        public void ServerAndStringConnectionExchangeStringsAndTheServerSeesTheConnectionComeAndGo()
        {
            int port = FreePort();
            IxraVoServer server = NewServer(port, StringChain());
            ManualResetEvent added = new ManualResetEvent(false);
            ManualResetEvent removed = new ManualResetEvent(false);
            ManualResetEvent serverRead = new ManualResetEvent(false);
            ManualResetEvent clientRead = new ManualResetEvent(false);
            ArrayList serverGot = ArrayList.Synchronized(new ArrayList());
            ArrayList clientGot = ArrayList.Synchronized(new ArrayList());
            IxraVoID addedId = null, removedId = null;
            server.OnNewConnection += (s, a) =>
            {
                addedId = a.ConnectionID;
                IIxraVoMessageTransport transport = (IIxraVoMessageTransport)a.Connection.FindFirstImplementation(typeof(IIxraVoMessageTransport));
                transport.OnRead += (s2, r) =>
                {
                    string text = ((IxraVoStringMessage)r.Message).String;
                    serverGot.Add(text);
                    transport.AsyncSend(new IxraVoStringMessage("re: " + text, Encoding.UTF8), null);
                    if (serverGot.Count == 2) serverRead.Set();
                };
                transport.ReadingEnabled = true;
                ((IIxraVoControllableLayer)transport).Initialize();
                added.Set();
            };
            server.OnRemoveConnection += (s, a) => { removedId = a.ConnectionID; removed.Set(); };
            server.Start();
            IxraVoStringTCPConnection client = new IxraVoStringTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + port), new IxraVoID("client"), true);
            client.OnRead += (s, r) =>
            {
                clientGot.Add(((IxraVoStringMessage)r.Message).String);
                if (clientGot.Count == 2) clientRead.Set();
            };
            try
            {
                client.SyncConnect();
                Assert.True(added.WaitOne(WAIT));
                client.AsyncSend(new IxraVoStringMessage("hello", Encoding.UTF8), null);
                client.AsyncSend(new IxraVoStringMessage("wörld", Encoding.UTF8), null);
                Assert.True(serverRead.WaitOne(WAIT));
                Assert.Equal(new object[] { "hello", "wörld" }, serverGot.ToArray());
                Assert.True(clientRead.WaitOne(WAIT));
                Assert.Equal(new object[] { "re: hello", "re: wörld" }, clientGot.ToArray());

                client.Close();
                Assert.True(removed.WaitOne(WAIT));
                Assert.Equal(addedId, removedId);
            }
            finally
            {
                client.Close();
                server.Stop();
            }
        }

        [Fact]
        public void AfterAConnectionLeavesTheServerServesTheNextOne()
        {
            int port = FreePort();
            IxraVoServer server = NewServer(port, StringChain());
            Hashtable handlers = Hashtable.Synchronized(new Hashtable());
            ArrayList got = ArrayList.Synchronized(new ArrayList());
            Semaphore read = new Semaphore(0, 10);
            Semaphore removed = new Semaphore(0, 10);
            server.OnNewConnection += (s, a) =>
            {
                IIxraVoMessageTransport transport = (IIxraVoMessageTransport)a.Connection.FindFirstImplementation(typeof(IIxraVoMessageTransport));
                IxraVoReadDelegate onRead = (s2, r) => { got.Add(a.ConnectionID + " " + ((IxraVoStringMessage)r.Message).String); read.Release(); };
                handlers[a.ConnectionID] = onRead;
                transport.OnRead += onRead;
                transport.ReadingEnabled = true;
                ((IIxraVoControllableLayer)transport).Initialize();
            };
            // The server hands a finished connection's layers to the next one, so its handler goes.
            server.OnRemoveConnection += (s, a) =>
            {
                ((IIxraVoMessageTransport)a.Connection).OnRead -= (IxraVoReadDelegate)handlers[a.ConnectionID];
                removed.Release();
            };
            server.Start();
            try
            {
                IxraVoStringTCPConnection[] clients = new IxraVoStringTCPConnection[6];
                for (int i = 1; i <= 5; i++)
                {
                    clients[i] = new IxraVoStringTCPConnection(IxraVoLoopPoolImpl.Instance(),
                        new IxraVoInetAddress("127.0.0.1:" + port), new IxraVoID("client"), true);
                    clients[i].SyncConnect();
                    clients[i].AsyncSend(new IxraVoStringMessage("from " + i, Encoding.UTF8), null);
                    Assert.True(read.WaitOne(WAIT));
                    // The first three leave one after the other; the last two stay connected at once.
                    if (i > 3) continue;
                    clients[i].Close();
                    Assert.True(removed.WaitOne(WAIT));
                }
                clients[4].AsyncSend(new IxraVoStringMessage("again", Encoding.UTF8), null);
                Assert.True(read.WaitOne(WAIT));
                clients[4].Close();
                clients[5].Close();
                Assert.Equal(new object[] { "server #1 from 1", "server #2 from 2", "server #3 from 3",
                    "server #4 from 4", "server #5 from 5", "server #4 again" }, got.ToArray());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AfterAConnectionHandlerThrowsTheServerReportsItAndAcceptsTheNext()
        {
            int port = FreePort();
            IxraVoServer server = NewServer(port, StringChain());
            Semaphore added = new Semaphore(0, 10);
            ManualResetEvent failed = new ManualResetEvent(false);
            int count = 0;
            server.OnNewConnection += (s, a) =>
            {
                added.Release();
                if (Interlocked.Increment(ref count) == 1) throw new InvalidOperationException("handler failed");
            };
            server.OnError += (s, a) => { if (a.Exception is InvalidOperationException) failed.Set(); };
            server.Start();
            try
            {
                using (TcpClient first = new TcpClient("127.0.0.1", port))
                {
                    Assert.True(added.WaitOne(WAIT));
                    Assert.True(failed.WaitOne(WAIT));
                    using (TcpClient second = new TcpClient("127.0.0.1", port))
                    {
                        Assert.True(added.WaitOne(WAIT));
                    }
                }
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A connection that the test drops on its own thread, as a connection's I/O thread does.
        /// </summary>
        class DroppingLayer : IxraVoAbstractLayer, IIxraVoTransportErrorStatus
        {
            public event IxraVoConnectionLayerStateDelegate OnPipeBroken;
            public DroppingLayer(IxraVoID id_) { m_id = id_; }
            public void Drop() { OnPipeBroken(this, new IxraVoConnectionLayerEventArgs(IxraVoConnectionLayerStateEnum.DISCONNECTED, m_id, this)); }
        }

        class DroppingFactory : IIxraVoServerPolicyFactory
        {
            public IIxraVoLayer Create(IxraVoLayerConfig config_, IxraVoID name_, object userContext_) { return new DroppingLayer(name_); }
            public void Dispose(IIxraVoLayer layer_) { }
        }

        /// <summary>
        /// The server with its table's size in view.
        /// </summary>
        class CountingServer : IxraVoServer
        {
            public CountingServer(IIxraVoLoop loop_, IIxraVoAcceptor acceptor_)
                : base(loop_, new IxraVoID("server"), acceptor_, new IxraVoSimpleUserContextFactory(), new DroppingFactory()) { }
            public int Count { get { return m_connections.Count; } }
        }

        [Fact]
        public void ConnectionsDroppedOnOtherThreadsWhileOthersAreAcceptedAreEachRemovedOnce()
        {
            const int COUNT = 200000;
            IIxraVoLoop loop = IxraVoLoopPoolImpl.Instance();
            CountingServer server = new CountingServer(loop,
                new IxraVoTCPAcceptor(new IxraVoID("acceptor"), loop, new IxraVoInetAddress("127.0.0.1:" + FreePort())));
            BlockingCollection<DroppingLayer> accepted = new BlockingCollection<DroppingLayer>();
            int removed = 0;
            Exception failure = null;
            server.OnNewConnection += (s, a) => accepted.Add((DroppingLayer)a.Connection);
            server.OnRemoveConnection += (s, a) => Interlocked.Increment(ref removed);
            // One thread accepts, as the acceptor does; three drop what it accepted.
            Thread[] threads = new Thread[4];
            threads[0] = new Thread(() =>
            {
                try { for (int i = 0; i < COUNT; i++) server.Accept(null, new IxraVoAcceptEventArgs(new IxraVoID("acceptor"), new IxraVoLayerConfig())); }
                catch (Exception e) { failure = e; }
                accepted.CompleteAdding();
            });
            for (int t = 1; t < threads.Length; t++)
            {
                threads[t] = new Thread(() =>
                {
                    try { foreach (DroppingLayer l in accepted.GetConsumingEnumerable()) l.Drop(); }
                    catch (Exception e) { failure = e; }
                });
            }
            foreach (Thread t in threads) { t.IsBackground = true; t.Start(); }
            foreach (Thread t in threads) Assert.True(t.Join(WAIT * 3));
            Assert.Null(failure);
            Assert.Equal(COUNT, removed);
            Assert.Equal(0, server.Count);
        }

        static byte[] Frame(string text_)
        {
            byte[] body = Encoding.UTF8.GetBytes(text_);
            byte[] frame = new byte[4 + body.Length];
            frame[0] = (byte)(body.Length >> 24); frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8); frame[3] = (byte)body.Length;
            Array.Copy(body, 0, frame, 4, body.Length);
            return frame;
        }

        /// <summary>
        /// Starts a server on a free port whose connections read in the background and hand what
        /// they read to the given handler.
        /// </summary>
        static IxraVoServer ReadingServer(IIxraVoLayer exemplar_, out int port_, IxraVoReadDelegate onRead_)
        {
            port_ = FreePort();
            IxraVoServer server = NewServer(port_, exemplar_);
            server.OnNewConnection += (s, a) =>
            {
                IIxraVoMessageTransport transport = (IIxraVoMessageTransport)a.Connection.FindFirstImplementation(typeof(IIxraVoMessageTransport));
                transport.OnRead += onRead_;
                transport.ReadingEnabled = true;
                ((IIxraVoControllableLayer)transport).Initialize();
            };
            server.Start();
            return server;
        }

        [Fact]
        public void APartialFrameWaitsForTheRestAndFramesInOneReadComeApart()
        {
            ArrayList got = ArrayList.Synchronized(new ArrayList());
            ManualResetEvent two = new ManualResetEvent(false);
            int port;
            IxraVoServer server = ReadingServer(StringChain(), out port,
                (s, r) => { got.Add(((IxraVoStringMessage)r.Message).String); if (got.Count == 2) two.Set(); });
            try
            {
                using (TcpClient peer = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = peer.GetStream();
                    byte[] first = Frame("hello");
                    stream.Write(first, 0, 7);
                    Thread.Sleep(300);
                    Assert.Empty(got);

                    byte[] second = Frame("second");
                    byte[] rest = new byte[first.Length - 7 + second.Length];
                    Array.Copy(first, 7, rest, 0, first.Length - 7);
                    Array.Copy(second, 0, rest, first.Length - 7, second.Length);
                    stream.Write(rest, 0, rest.Length);
                    Assert.True(two.WaitOne(WAIT));
                    Assert.Equal(new object[] { "hello", "second" }, got.ToArray());
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AFrameOfLengthZeroIsAProtocolError()
        {
            int port = FreePort();
            IxraVoServer server = NewServer(port, StringChain());
            IIxraVoMessageTransport transport = null;
            ManualResetEvent added = new ManualResetEvent(false);
            server.OnNewConnection += (s, a) =>
            {
                transport = (IIxraVoMessageTransport)a.Connection.FindFirstImplementation(typeof(IIxraVoMessageTransport));
                added.Set();
            };
            server.Start();
            try
            {
                using (TcpClient peer = new TcpClient("127.0.0.1", port))
                {
                    // A good frame, then one whose length is zero.
                    byte[] frames = new byte[8 + 4];
                    Array.Copy(Frame("fine"), 0, frames, 0, 8);
                    peer.GetStream().Write(frames, 0, frames.Length);
                    Assert.True(added.WaitOne(WAIT));
                    IxraVoStringMessage message = new IxraVoStringMessage();
                    Assert.Equal(8, transport.SyncRead(message, WAIT));
                    Assert.Equal("fine", message.String);
                    Assert.Throws<IxraVoProtocolException>(() => transport.SyncRead(new IxraVoStringMessage(), WAIT));
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AConnectionTheServerCannotBuildIsReportedAsAnError()
        {
            int port = FreePort();
            // The receiver and transmitter find no stream below them.
            IxraVoStringProtocol protocol = new IxraVoStringProtocol();
            IxraVoServer server = NewServer(port, IxraVoLayerUtils.BuildChain(new IxraVoMessageTransport(),
                new IxraVoMessageReceiver(protocol), new IxraVoMessageTransmitter(protocol)));
            ManualResetEvent failed = new ManualResetEvent(false);
            Exception error = null;
            bool added = false;
            server.OnError += (s, a) => { error = a.Exception; failed.Set(); };
            server.OnNewConnection += (s, a) => added = true;
            server.Start();
            try
            {
                Assert.Throws<IxraVoInvalidOperationException>(() => server.Start());
                using (TcpClient peer = new TcpClient("127.0.0.1", port))
                {
                    Assert.True(failed.WaitOne(WAIT));
                    Assert.IsType<IxraVoInvalidLayerConfigurationException>(error);
                    Assert.False(added);
                }
            }
            finally
            {
                server.Stop();
            }
            Assert.Throws<IxraVoInvalidOperationException>(() => server.Stop());
        }

        [Fact]
        public void AMessageLargerThanOneReadArrivesWholeAsAStream()
        {
            IxraVoStringProtocol protocol = new IxraVoStringProtocol();
            IIxraVoLayer exemplar = IxraVoLayerUtils.BuildChain(new IxraVoMessageTransport(),
                new IxraVoStreamingMessageReceiver(new IxraVoStringMessageFrameInspector()),
                new IxraVoMessageTransmitter(protocol), new IxraVoTCPChannel(), new IxraVoIOStream());
            Queue messages = Queue.Synchronized(new Queue());
            Semaphore arrived = new Semaphore(0, 10);
            int port;
            IxraVoServer server = ReadingServer(exemplar, out port,
                (s, r) => { messages.Enqueue(r.Message); arrived.Release(); });
            StringBuilder big = new StringBuilder();
            for (int i = 0; big.Length < 100000; i++) big.Append(i).Append(',');
            IxraVoStringTCPConnection client = new IxraVoStringTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + port), new IxraVoID("client"), false);
            try
            {
                client.SyncConnect();
                client.AsyncSend(new IxraVoStringMessage(big.ToString(), Encoding.UTF8), null);
                client.AsyncSend(new IxraVoStringMessage("after", Encoding.UTF8), null);
                Assert.True(arrived.WaitOne(WAIT));
                Assert.Equal(big.ToString(), ReadToEnd((IxraVoStreamingInputMessage)messages.Dequeue()));
                Assert.True(arrived.WaitOne(WAIT));
                Assert.Equal("after", ReadToEnd((IxraVoStreamingInputMessage)messages.Dequeue()));
            }
            finally
            {
                client.Close();
                server.Stop();
            }
        }

        [Fact]
        public void AReadWaitingAtTheEndOfAStreamedMessageEndsWhenTheMessageCompletes()
        {
            IxraVoStreamingInputMessage message = new IxraVoStreamingInputMessage();
            message.AddBuffer(new IxraVoBoundedBuffer(Encoding.ASCII.GetBytes("abc")));
            byte[] buf = new byte[10];
            Assert.Equal(3, message.Stream.Read(buf, 0, buf.Length));
            IAsyncResult waiting = message.Stream.BeginRead(buf, 0, buf.Length, null, null);
            Assert.False(waiting.AsyncWaitHandle.WaitOne(200));
            message.Complete();
            Assert.True(waiting.AsyncWaitHandle.WaitOne(WAIT));
            Assert.Equal(0, message.Stream.EndRead(waiting));
        }

        static string ReadToEnd(IxraVoStreamingInputMessage message_)
        {
            System.IO.MemoryStream all = new System.IO.MemoryStream();
            byte[] buf = new byte[3000];
            int n;
            do
            {
                IAsyncResult read = message_.Stream.BeginRead(buf, 0, buf.Length, null, null);
                Assert.True(read.AsyncWaitHandle.WaitOne(WAIT));
                n = message_.Stream.EndRead(read);
                all.Write(buf, 0, n);
            } while (n > 0);
            return Encoding.UTF8.GetString(all.ToArray());
        }
    }
}
