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
    /// BeginRead waits in the transport's queue.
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

        [Fact]
        public void WhenThePeerDropsEveryQueuedReadFails()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(listener);
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    Task<Exception> first = Read(conn);
                    Task<Exception> second = Read(conn);
                    listener.Stop();
                    peer.Close();
                    Completes(first, "the first read");
                    Completes(second, "the read queued behind it");
                }
            }
            finally
            {
                conn.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void CloseEndsAReadStillWaiting()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IxraVoTCPConnection conn = NewConnection(listener);
            try
            {
                conn.SyncConnect();
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    Task<Exception> read = Read(conn);
                    conn.Close();
                    Completes(read, "the read");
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
