using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PrireFen.IxraVo;
using Xunit;

namespace IxraVo.Tests
{
    /// <summary>
    /// The message transport under the TCP connection (I2) with reading disabled, where each
    /// BeginRead waits in the transport's queue; and the multiplexed operation that completes once
    /// all its children are done.
    /// </summary>
    public class MessageTests
    {
        const int WAIT = 10000;

        static IxraVoTCPConnection NewConnection(TcpListener listener_)
        {
            return new IxraVoTCPConnection(IxraVoLoopPoolImpl.Instance(),
                new IxraVoInetAddress("127.0.0.1:" + ((IPEndPoint)listener_.LocalEndpoint).Port), new IxraVoID("test"), false);
        }

        /// <summary>
        /// Starts a read and returns what its EndRead throws, or null if it never completed.
        /// </summary>
        static Task<Exception> Read(IxraVoTCPConnection conn_)
        {
            TaskCompletionSource<Exception> done = new TaskCompletionSource<Exception>();
            conn_.BeginRead(new IxraVoByteMessage(), res_ =>
            {
                try { conn_.EndRead(res_); done.SetResult(new Exception("the read succeeded")); }
                catch (Exception e) { done.SetResult(e); }
            }, null);
            return done.Task;
        }

        static void Completes(Task<Exception> read_, string what_)
        {
            Assert.True(read_.Wait(WAIT), what_ + " never completed");
            Assert.IsType<IxraVoBrokenPipeException>(read_.Result);
        }

        /// <summary>
        /// Connects a connection to a loopback peer and runs body_ with both; the connection is
        /// closed and the listener stopped afterwards.
        /// </summary>
        static void WithConnectedPeer(Action<IxraVoTCPConnection, TcpListener, TcpClient> body_)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(listener);
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    body_(conn, listener, peer);
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void WhenThePeerDropsEveryQueuedReadFails()
        {
            WithConnectedPeer((conn, listener, peer) =>
            {
                Task<Exception> first = Read(conn);
                Task<Exception> second = Read(conn);
                listener.Stop();
                peer.Close();
                Completes(first, "the first read");
                Completes(second, "the read queued behind it");
            });
        }

        [Fact]
        public void CloseEndsAReadStillWaiting()
        {
            WithConnectedPeer((conn, listener, peer) =>
            {
                Task<Exception> read = Read(conn);
                conn.Close();
                Completes(read, "the read");
            });
        }

        /// <summary>A receiver whose stream can no longer start a read.</summary>
        class ReceiverThatCannotStart : IIxraVoMessageReceiver
        {
            public IIxraVoMessage CreateEmptyMessage() { return new IxraVoByteMessage(); }
            public IAsyncResult BeginRead(IIxraVoMessage message_, AsyncCallback cb_, object state_) { throw new System.IO.IOException("the stream is closed"); }
            public int EndRead(IAsyncResult ar_) { throw new NotSupportedException(); }
            public int SyncRead(IIxraVoMessage message_, int timeoutMilliSeconds_) { throw new NotSupportedException(); }
        }

        [Fact]
        public void AReadWhoseReceiveCannotStartFailsWithItsError()
        {
            IxraVoMessageTransport transport = new IxraVoMessageTransport();
            transport.MessageReceiver = new ReceiverThatCannotStart();
            Assert.Throws<System.IO.IOException>(() => transport.SyncRead(new IxraVoByteMessage(), WAIT));
        }

        [Fact]
        public void TwoChildrenFinishingTogetherCompleteTheOperationOnce()
        {
            const int ROUNDS = 20000;
            int[] callbacks = new int[ROUNDS];
            IxraVoMultiplexedAsyncOperation.ChildOperation[,] children = new IxraVoMultiplexedAsyncOperation.ChildOperation[ROUNDS, 2];
            for (int round = 0; round < ROUNDS; round++)
            {
                int r = round;
                IxraVoMultiplexedAsyncOperation op = new IxraVoMultiplexedAsyncOperation(IxraVoLoopPoolImpl.Instance(),
                    res_ => Interlocked.Increment(ref callbacks[r]), null, 2);
                children[round, 0] = op.CreateChild(null);
                children[round, 1] = op.CreateChild(null);
            }
            // Each round both threads spin on one flag and then finish their child, the second a
            // little later each round, so that the two finishes meet.
            int go = -1, finished = -1;
            Exception[] errors = new Exception[2];
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            Thread other = new Thread(() =>
            {
                try
                {
                    for (int round = 0; round < ROUNDS; round++)
                    {
                        while (Volatile.Read(ref go) < round) if (clock.ElapsedMilliseconds > WAIT) return;
                        Thread.SpinWait(round % 64);
                        children[round, 1].DoneOperation();
                        Volatile.Write(ref finished, round);
                    }
                }
                catch (Exception e) { errors[1] = e; }
            });
            other.Start();
            try
            {
                for (int round = 0; round < ROUNDS && errors[1] == null; round++)
                {
                    Volatile.Write(ref go, round);
                    children[round, 0].DoneOperation();
                    while (Volatile.Read(ref finished) < round && errors[1] == null && clock.ElapsedMilliseconds < WAIT) { }
                }
            }
            catch (Exception e) { errors[0] = e; Volatile.Write(ref go, ROUNDS); }
            Assert.True(other.Join(WAIT));
            Assert.Null(errors[0] ?? errors[1]);
            Assert.All(callbacks, n_ => Assert.Equal(1, n_));
        }
    }
}
