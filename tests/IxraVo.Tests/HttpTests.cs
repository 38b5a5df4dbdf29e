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
    /// The HTTP request/response client and the HTTP message transport against a loopback
    /// HttpListener, and a loopback server that takes the request and never answers.
    /// </summary>
    public class HttpTests
    {
        const int WAIT = 10000;

        /// <summary>A listener that answers every request through handle_ until disposed.</summary>
        sealed class Server : IDisposable
        {
            readonly HttpListener m_listener = new HttpListener();
            readonly Thread m_thread;
            public readonly int Port = FreePort();

            public Server(Action<HttpListenerContext> handle_)
            {
                m_listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                m_listener.Start();
                m_thread = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext ctx = m_listener.GetContext();
                            handle_(ctx);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                m_thread.IsBackground = true;
                m_thread.Start();
            }

            public void Dispose()
            {
                m_listener.Close();
                m_thread.Join(WAIT);
            }
        }

        static void Reply(HttpListenerContext ctx_, int status_, string body_)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(body_);
            ctx_.Response.StatusCode = status_;
            ctx_.Response.ContentLength64 = bytes.Length;
            ctx_.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static string Body(HttpListenerContext ctx_)
        {
            using (StreamReader r = new StreamReader(ctx_.Request.InputStream, Encoding.ASCII))
                return r.ReadToEnd();
        }

        static IxraVoHttpRequestResponseClient NewClient(int port_)
        {
            IxraVoHttpRequestResponseClient client = new IxraVoHttpRequestResponseClient();
            ((IIxraVoEndPointSetup)client).EndPoint = new IxraVoInetAddress("http://127.0.0.1:" + port_).GetEndPoint(0);
            return client;
        }

        static IxraVoHttpRequest Post(string path_, string body_)
        {
            IxraVoHttpRequest request = new IxraVoHttpRequest("POST", HttpVersion.Version11, new IxraVoHttpRequestHeaders(), path_);
            request.Body = Encoding.ASCII.GetBytes(body_);
            return request;
        }

        [Fact]
        public void RequestWithHeadersGetsItsResponse()
        {
            string seen = null;
            using (Server server = new Server(ctx =>
            {
                seen = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.Headers["X-Ask"]
                    + " " + ctx.Request.UserAgent + " " + ctx.Request.ContentType + " " + Body(ctx);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.Headers.Add("X-Answer", "42");
                Reply(ctx, 200, "pong");
            }))
            {
                IxraVoHttpRequest request = Post("echo", "ping");
                request.Headers.UserAgent = "tests";
                request.Headers.ContentType = "text/plain";
                request.Headers.Headers.Add("X-Ask", "why");

                IIxraVoHttpResponse response = NewClient(server.Port).SyncSendRequest(request, WAIT);

                Assert.Equal("POST /echo why tests text/plain ping", seen);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("OK", response.StatusDescription);
                Assert.Equal(HttpVersion.Version11, response.ProtocolVersion);
                Assert.Equal("42", response.Headers.Headers["X-Answer"]);
                Assert.Equal("text/plain", response.Headers.ContentType);
                Assert.Equal(4, response.Headers.ContentLength);
                Assert.Equal("pong", Encoding.ASCII.GetString(response.Body));
            }
        }

        [Fact]
        public void GetWithoutBodyGetsItsResponse()
        {
            using (Server server = new Server(ctx => Reply(ctx, 200, ctx.Request.HttpMethod)))
            {
                IxraVoHttpRequest request = new IxraVoHttpRequest("GET", null, null, "/");
                IIxraVoHttpResponse response = NewClient(server.Port).SyncSendRequest(request, WAIT);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("GET", Encoding.ASCII.GetString(response.Body));
            }
        }

        [Fact]
        public void ErrorStatusComesBackAsTheResponse()
        {
            using (Server server = new Server(ctx => Reply(ctx, 404, "no such thing")))
            {
                IIxraVoHttpResponse response = NewClient(server.Port).SyncSendRequest(Post("/missing", "x"), WAIT);
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("Not Found", response.StatusDescription);
                Assert.Equal("no such thing", Encoding.ASCII.GetString(response.Body));
            }
        }

        [Fact]
        public void BodyOfUnknownLengthIsReadToTheEnd()
        {
            using (Server server = new Server(ctx =>
            {
                ctx.Response.SendChunked = true;
                byte[] part = Encoding.ASCII.GetBytes("chunk");
                for (int i = 0; i < 3; i++)
                {
                    ctx.Response.OutputStream.Write(part, 0, part.Length);
                    ctx.Response.OutputStream.Flush();
                }
            }))
            {
                IIxraVoHttpResponse response = NewClient(server.Port).SyncSendRequest(Post("/", "x"), WAIT);
                Assert.Equal(-1, response.Headers.ContentLength);
                Assert.Equal("chunkchunkchunk", Encoding.ASCII.GetString(response.Body));
            }
        }

        [Fact]
        public void GetWithABodyFailsInsteadOfRetrying()
        {
            using (Server server = new Server(ctx => Reply(ctx, 200, "")))
            {
                IxraVoHttpRequest request = new IxraVoHttpRequest("GET", null, null, "/");
                request.Body = Encoding.ASCII.GetBytes("x");
                Assert.Throws<IxraVoHttpException>(() => NewClient(server.Port).SyncSendRequest(request, WAIT));
            }
        }

        [Fact]
        public void BodyCutShortIsAnError()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread peer = new Thread(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    string head = "";
                    while (!head.EndsWith("\r\n\r\n")) head += (char)s.ReadByte();
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 10\r\nConnection: close\r\n\r\nabc");
                    s.Write(reply, 0, reply.Length);
                }
            });
            peer.IsBackground = true;
            peer.Start();
            try
            {
                IxraVoHttpRequest request = new IxraVoHttpRequest("GET", null, null, "/");
                Assert.Throws<IxraVoHttpException>(() => NewClient(((IPEndPoint)listener.LocalEndpoint).Port).SyncSendRequest(request, WAIT));
                Assert.True(peer.Join(WAIT));
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Takes connections and reads from them, but never answers.</summary>
        sealed class SilentServer : IDisposable
        {
            readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            readonly System.Collections.Generic.List<TcpClient> m_clients = new System.Collections.Generic.List<TcpClient>();
            public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

            public SilentServer()
            {
                m_listener.Start();
                m_listener.BeginAcceptTcpClient(Accept, null);
            }

            void Accept(IAsyncResult res_)
            {
                try
                {
                    TcpClient c = m_listener.EndAcceptTcpClient(res_);
                    lock (m_clients) m_clients.Add(c);
                    c.GetStream().BeginRead(new byte[4096], 0, 4096, r => { }, null);
                    m_listener.BeginAcceptTcpClient(Accept, null);
                }
                catch (Exception) { }
            }

            public void Dispose()
            {
                m_listener.Stop();
                lock (m_clients) foreach (TcpClient c in m_clients) c.Close();
            }
        }

        [Fact]
        public void NoAnswerInTimeIsATimeout()
        {
            using (SilentServer server = new SilentServer())
            {
                IxraVoHttpRequestResponseClient client = NewClient(server.Port);
                Assert.Throws<IxraVoTimeOutException>(() => client.SyncSendRequest(Post("/", "x"), 300));
            }
        }

        /// <summary>The client's own hook sets the web request's timeout.</summary>
        class ShortTimeoutClient : IxraVoHttpRequestResponseClient
        {
            protected override void InterceptRequest(HttpWebRequest request_)
            {
                request_.Timeout = 300;
            }
        }

        [Fact]
        public void TimedOutWebRequestRaisesHttpTimeout()
        {
            using (SilentServer server = new SilentServer())
            {
                IxraVoHttpRequestResponseClient client = new ShortTimeoutClient();
                ((IIxraVoEndPointSetup)client).EndPoint = new IxraVoInetAddress("http://127.0.0.1:" + server.Port).GetEndPoint(0);
                IAsyncResult res = client.BeginSendRequest(Post("/", "x"), null, null);
                Assert.True(res.AsyncWaitHandle.WaitOne(WAIT));
                Assert.Throws<IxraVoHttpTimeoutException>(() => client.EndSendRequest(res));
            }
        }

        [Fact]
        public void AbortedRequestRaisesHttpAborted()
        {
            using (SilentServer server = new SilentServer())
            {
                IxraVoHttpRequestResponseClient client = NewClient(server.Port);
                IAsyncResult res = client.BeginSendRequest(Post("/", "x"), null, null);
                Thread.Sleep(300);
                client.Abort(res);
                Assert.True(res.AsyncWaitHandle.WaitOne(WAIT));
                Assert.Throws<IxraVoHttpAbortedException>(() => client.EndSendRequest(res));
            }
        }

        static IxraVoHttpMessageTransport NewTransport(int port_)
        {
            IxraVoHttpMessageTransport transport = new IxraVoHttpMessageTransport(new IxraVoByteProtocol());
            IxraVoLayerUtils.BuildAndConfigureChain(new IxraVoLayerConfig(), transport, NewClient(port_));
            return transport;
        }

        static IIxraVoMessage Message(IxraVoHttpMessageTransport transport_, string body_)
        {
            IIxraVoMessage message = transport_.CreateEmptyMessage();
            message.MessageContext = Post("/msg", body_);
            return message;
        }

        [Fact]
        public void TransportCarriesMessagesAndReplies()
        {
            using (Server server = new Server(ctx => Reply(ctx, 200, Body(ctx).ToUpper())))
            {
                IxraVoHttpMessageTransport transport = NewTransport(server.Port);

                Assert.Equal(3, transport.SyncSend(Message(transport, "one"), WAIT));
                IIxraVoMessage reply = transport.CreateEmptyMessage();
                Assert.Equal(3, transport.SyncRead(reply, WAIT));
                Assert.Equal("ONE", Text(reply));
                Assert.Equal(HttpStatusCode.OK, ((IIxraVoHttpResponse)reply.MessageContext).StatusCode);

                // Under Mono a request can complete inside BeginSend: twenty rounds in a row.
                for (int i = 0; i < 20; i++)
                {
                    IAsyncResult sent = transport.BeginSend(Message(transport, "two"), null, null);
                    Assert.True(sent.AsyncWaitHandle.WaitOne(WAIT));
                    Assert.Equal(3, transport.EndSend(sent));
                    IAsyncResult read = transport.BeginRead(reply = transport.CreateEmptyMessage(), null, null);
                    Assert.True(read.AsyncWaitHandle.WaitOne(WAIT));
                    Assert.Equal(3, transport.EndRead(read));
                    Assert.Equal("TWO", Text(reply));
                }
            }
        }

        [Fact]
        public void TransportSyncReadWithNoReplyTimesOut()
        {
            IxraVoHttpMessageTransport transport = NewTransport(FreePort());
            Exception error = null;
            Thread reader = new Thread(() =>
            {
                try { transport.SyncRead(transport.CreateEmptyMessage(), 300); }
                catch (Exception e) { error = e; }
            });
            reader.IsBackground = true;
            reader.Start();
            Assert.True(reader.Join(WAIT));
            Assert.IsType<IxraVoTimeOutException>(error);
        }

        [Fact]
        public void TransportReportsAFailedRequestAsPipeBroken()
        {
            IxraVoHttpMessageTransport transport = NewTransport(FreePort());
            ManualResetEvent broken = new ManualResetEvent(false);
            transport.OnPipeBroken += (s, a) => broken.Set();

            Assert.Equal(0, transport.SyncSend(Message(transport, "lost"), WAIT));
            Assert.True(broken.WaitOne(WAIT));
        }
    }
}
