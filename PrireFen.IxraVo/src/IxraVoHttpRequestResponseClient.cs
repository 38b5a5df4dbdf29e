/*
 * Sends HTTP requests through HttpWebRequest, each carried by an HttpRequestResponseOperation
 * through a chain of asynchronous callbacks. BeginSendRequest calls StartGetRequestStream, which
 * builds the web request. With no body it goes straight to StartGetResponse; otherwise it first
 * writes the body through DoneGetRequestStream and DoneWrite. DoneGetResponse then maps the
 * response, and DoneRead fills in its body. Errors caught along the way are stored on the
 * operation before OperationDoneNotifyUser, so EndSendRequest rethrows them. Begin calls are moved
 * onto the thread pool when fewer than two worker threads are free, or when they throw
 * InvalidOperationException.
 */
using System;
using System.IO;
using System.Net;

namespace PrireFen.IxraVo
{
    public class IxraVoHttpRequestResponseClient : IxraVoAbstractLayer, IIxraVoEndPointSetup, IIxraVoEndPointList, IIxraVoHttpRequestResponseClient
    {
		/// <summary>
		/// The setter casts the endpoint to IxraVoTCPEndPoint, so an endpoint of another type fails
		/// with InvalidCastException.
		/// </summary>
		protected IxraVoTCPEndPoint m_endPoint;
        /// <summary>
        /// The base URI text comes from the endpoint address; each relative path is appended to it
        /// as a plain string.
        /// </summary>
        protected string m_uri;
        protected IWebProxy m_proxy;

        /// <summary>
        /// These delegates are built once in Init and reused for every request.
        /// </summary>
        protected AsyncCallback m_doneGetRequestStream;
        protected AsyncCallback m_doneGetResponse;
        protected AsyncCallback m_doneWrite;
        protected AsyncCallback m_doneRead;

		/// <summary>
		/// Both default to true and are copied onto each new HttpWebRequest.
		/// </summary>
		protected bool m_keepAlive = true;
		protected bool m_pipelined = true;
		
        public IxraVoHttpRequestResponseClient()
        {
            Init();
        }

        protected override IxraVoAbstractLayer CloneAbstractLayer()
        {
            // Returns a client with default settings; this instance's endpoint, proxy and flags
            // are not carried over.
            return new IxraVoHttpRequestResponseClient();	
        }
		
        protected void Init()
        {
            m_doneGetRequestStream = new AsyncCallback(DoneGetRequestStream);
            m_doneGetResponse = new AsyncCallback(DoneGetResponse);
            m_doneWrite = new AsyncCallback(DoneWrite);
            m_doneRead = new AsyncCallback(DoneRead);
        }

        #region IEndPointList Members

        IIxraVoEndPoint IIxraVoEndPointSetup.EndPoint
        {
            set 
            {
                m_endPoint = (IxraVoTCPEndPoint)value;
                m_uri = m_endPoint.Address.ToString();
            }
            get 
            {
                return m_endPoint;
            }
        }

        /// <summary>
        /// There is only one endpoint, so there is never a next one to move to.
        /// </summary>
        bool IIxraVoEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum status_)
        {
            return false;
        }

        void IIxraVoEndPointList.ResetEndPointList()
        {
        }

        #endregion

        #region IIxraVoHttpRequestResponseClient members

        public bool KeepAlive
        {
            get
            {
                return m_keepAlive;
            }
            set
            {
                m_keepAlive = value;
            }            
        }

        public bool PipeLined
        {
            get
            {
                return m_pipelined;
            }
            set
            {
                m_pipelined = value;
            }
        }
        
        public IWebProxy Proxy
        {
            get
            {
                return m_proxy;
            }
            set
            {
                m_proxy = value;
            }
        }
        #endregion
        #region Protected methods

        /// <summary>
        /// Runs last in CreateHttpWebRequest, so an override sees every setting already applied and
        /// can change any of them.
        /// </summary>
        protected virtual void InterceptRequest(HttpWebRequest request_)
        {
        }

        /// <summary>
        /// Applies the URI, connection flags, proxy, method and version, then the typed headers,
        /// then the free-form headers, and finally InterceptRequest.
        /// </summary>
        protected HttpWebRequest CreateHttpWebRequest(IIxraVoHttpRequest request_)
        {
            HttpWebRequest webRequest;

            Uri uri = null;
            if (request_.RelativePath == null)
            {
                uri = new Uri(m_uri);
            }
            else
            {
                uri = new Uri(m_uri + request_.RelativePath);
            }
            webRequest = (HttpWebRequest)System.Net.HttpWebRequest.Create(uri);
            webRequest.KeepAlive = m_keepAlive;
            webRequest.Pipelined = m_pipelined;

            if (m_proxy != null)
                webRequest.Proxy = m_proxy;

            // A null or empty method leaves the HttpWebRequest default in place.
            if (request_.Method != null && request_.Method != String.Empty)
            {
                webRequest.Method = request_.Method;
            }

            if (request_.ProtocolVersion != null)
            {
                webRequest.ProtocolVersion = request_.ProtocolVersion;
            }

            IIxraVoHttpRequestHeaders headers = request_.Headers;
            if (headers != null)
            {
                string str;
                int num;
                DateTime dt;

                if ((str = headers.Accept) != null && str != String.Empty)
                {
                    webRequest.Accept = str;
                }
                if ((str = headers.Connection) != null && str != String.Empty)
                {
                    webRequest.Connection = str;
                }
                // The long length is cast to int, and only a positive value is applied; zero or -1
                // leaves the request's length untouched.
                if ((num = (int)headers.ContentLength) > 0)
                {
                    webRequest.ContentLength = num;
                }
                if ((str = headers.ContentType) != null && str != String.Empty)
                {
                    webRequest.ContentType = str;
                }
                if ((str = headers.Expect) != null && str != String.Empty)
                {
                    webRequest.Expect = str;
                }
                // DateTime.MinValue means the header is not set.
                if ((dt = headers.IfModifiedSince) != DateTime.MinValue)
                {
                    webRequest.IfModifiedSince = dt;
                }
                if ((str = headers.Referer) != null && str != String.Empty)
                {
                    webRequest.Referer = str;
                }
                if ((str = headers.TransferEncoding) != null && str != String.Empty)
                {
                    webRequest.TransferEncoding = str;
                }
                if ((str = headers.UserAgent) != null && str != String.Empty)
                {
                    webRequest.UserAgent = str;
                }

                AddHeaders(webRequest, headers.Headers);
            }

            InterceptRequest(webRequest);

            return webRequest;
        }	

        /// <summary>
        /// Uses Add, so a name already on the request gets the value added rather than replaced.
        /// </summary>
        private void AddHeaders(HttpWebRequest request_, WebHeaderCollection headers_)
        {
            WebHeaderCollection reqHd = request_.Headers;
            foreach (string s in headers_.Keys)
            {
                reqHd.Add(s, headers_[s]);
            }
        }
        /// <summary>
        /// The body array is allocated at the announced length so DoneGetResponse can read straight
        /// into it; without a positive length it is null.
        /// </summary>
        protected virtual IIxraVoHttpResponse CreateHttpResponse(HttpWebResponse response_)
        {
            IxraVoHttpResponseHeaders respHeaders = new IxraVoHttpResponseHeaders(response_.ContentEncoding, response_.ContentLength, response_.ContentType, response_.LastModified, response_.Server, response_.Headers);
            return new IxraVoHttpResponse(response_.ContentLength > 0 ? new byte[response_.ContentLength] : null, response_.StatusCode, response_.StatusDescription, response_.ProtocolVersion, respHeaders);
        }

        /// <summary>
        /// RequestCanceled maps to IxraVoHttpAbortedException and Timeout to
        /// IxraVoHttpTimeoutException; every other status becomes a plain IxraVoHttpException
        /// carrying the message and the status.
        /// </summary>
        protected IxraVoHttpException GetHttpException(WebException e_)
        {
            switch (e_.Status)
            {		
            case WebExceptionStatus.RequestCanceled:
                return new IxraVoHttpAbortedException("Request has been aborted by client itself", e_);
            case WebExceptionStatus.Timeout:
                return new IxraVoHttpTimeoutException("Request has been timed out by client", e_);
            default:
                return new IxraVoHttpException(String.Format("HTTP Error:{0}, WebExceptionStatus={1}", e_.Message, e_.Status), e_);                
            }
        }
        #endregion

        #region IIxraVoHttpRequestResponseClient Members
        /// <summary>
        /// Runs the asynchronous path with no callback and waits up to timeout_ milliseconds. If
        /// the operation is still incomplete it throws without calling EndSendRequest or Abort;
        /// otherwise EndSendRequest returns the response or rethrows the stored error.
        /// </summary>
        public IIxraVoHttpResponse SyncSendRequest(IIxraVoHttpRequest req_, int timeout_)
        {
			IAsyncResult res = BeginSendRequest(req_, null, null);
			res.AsyncWaitHandle.WaitOne(timeout_, false);
			if (!res.IsCompleted)
				throw new IxraVoTimeOutException(this.m_id, "IxraVoHttpRequestResponseClient SyncSendRequest timeout");
			return EndSendRequest(res);
        }

        /// <summary>
        /// Returns the number of worker threads currently free, not the pool's maximum.
        /// </summary>
        protected int GetNumWorkerThread()
		{
			int numWorkerThread, numIOCPThreads;
			System.Threading.ThreadPool.GetAvailableThreads(out numWorkerThread, out numIOCPThreads);
			return numWorkerThread;
		}
		
        public IAsyncResult BeginSendRequest(IIxraVoHttpRequest request_, AsyncCallback cb_, object state_)
        {
            HttpRequestResponseOperation op = new HttpRequestResponseOperation(request_, cb_, state_);

            StartGetRequestStream(op);
            return op;
        }

        /// <summary>
        /// Takes object so it can also serve as a WaitCallback. A requeued run builds a fresh
        /// HttpWebRequest for the same operation.
        /// </summary>
        private void StartGetRequestStream(object state_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)state_;

            HttpWebRequest req = CreateHttpWebRequest(op.m_request);

            op.m_bytesToSend = op.m_request.Body;
            op.m_webRequest = req;

            try
            {
                // A request without a body (a GET) has no request stream: the web request
                // refuses one with a ProtocolViolationException, an InvalidOperationException.
                if (op.m_bytesToSend == null)
                {
                    StartGetResponse(op);
                }
                else if (GetNumWorkerThread() < 2)
                {
                    // With fewer than two free workers, the whole step is deferred to a pool
                    // thread instead of starting now.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(StartGetRequestStream), op);
                }
                else
                {
                    op.m_webRequest.BeginGetRequestStream(m_doneGetRequestStream, op);
                }
            }
            catch (ProtocolViolationException e)
            {
                // A request the web request refuses, e.g. a GET with a body: trying again cannot help.
                op.Exception = new IxraVoHttpException(e.Message, e);
                op.OperationDoneNotifyUser();
            }
            catch (InvalidOperationException)
            {
                // ProtocolViolationException derives from InvalidOperationException and is caught
                // above; any other InvalidOperationException reruns the whole step later on a pool
                // thread.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(StartGetRequestStream), op);
            }
        }

        /// <summary>
        /// Ends the request-stream call and starts writing the whole body in one call; DoneWrite
        /// continues.
        /// </summary>
        protected void DoneGetRequestStream(IAsyncResult res_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)res_.AsyncState;

            try
            {
                Stream stream = op.m_webRequest.EndGetRequestStream(res_);
                // Kept on the operation so DoneWrite can end the write and close the stream.
                op.m_stream = stream;
                stream.BeginWrite(op.m_bytesToSend, 0, op.m_bytesToSend.Length, m_doneWrite, op);
            }
            catch (WebException e)
            {
                op.Exception = GetHttpException(e);
                op.OperationDoneNotifyUser();
            }
            catch (Exception e)
            {
                op.Exception = new IxraVoHttpException("Other exception", e);
                op.OperationDoneNotifyUser();
            }
        }

        /// <summary>
        /// Finishes the body write and moves on to the response phase.
        /// </summary>
        protected void DoneWrite(IAsyncResult res_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)res_.AsyncState;

            try
            {
                op.m_stream.EndWrite(res_);
                StartGetResponse(op);
            }
            catch (Exception e)
            {
                //Continue processing, but rethrow exception later
                op.Exception = new IxraVoHttpException(e.Message, e);
                op.OperationDoneNotifyUser();
            }
            finally
            {
                // The request stream is closed whether or not the write succeeded, after
                // StartGetResponse has already been called.
                if (op.m_stream != null)
                    op.m_stream.Close();
            }
        }

        /// <summary>
        /// Follows the same deferral and retry rules as StartGetRequestStream, but only the begin
        /// call is repeated and the existing web request is kept.
        /// </summary>
        protected void StartGetResponse(Object state_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)state_;

            try
            {
                if (GetNumWorkerThread() < 2)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(StartGetResponse), op);
                }
                else
                {
                    op.m_webRequest.BeginGetResponse(m_doneGetResponse, op);
                }
            }
            catch (ProtocolViolationException e)
            {
                op.Exception = new IxraVoHttpException(e.Message, e);
                op.OperationDoneNotifyUser();
            }
            catch (InvalidOperationException)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(StartGetResponse), op);
            }
        }

        /// <summary>
        /// Ends the response call and picks how to read the body from the announced content length.
        /// </summary>
        protected void DoneGetResponse(IAsyncResult res_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)res_.AsyncState;
            HttpWebResponse httpResp = null;
            IxraVoHttpException opException = null;

            try
            {
                try
                {
                    httpResp = (HttpWebResponse)op.m_webRequest.EndGetResponse(res_);
                } 
                catch (WebException e)
                {
                    // An HTTP error status still carries a response, so it is handled like success
                    // and the caller sees the status code; only failures without a response become
                    // exceptions.
                    if (e.Response != null)
                        httpResp = (HttpWebResponse)e.Response;
                    else
                        opException = GetHttpException(e);
                }

                if (httpResp != null)
                {
                    IIxraVoHttpResponse response = CreateHttpResponse(httpResp);
                    Stream s = httpResp.GetResponseStream();
                    // -1 means no length was announced, so the body is read in MaxReadSize chunks
                    // into a growing IxraVoBuffer until the stream ends.
                    if (response.Headers.ContentLength == -1)
                    {
                        HttpResponseStreamReadOperation ro = new HttpResponseStreamReadOperation(s, response, op, true);
                        s.BeginRead(ro.m_buffer.GetBytes(), ro.m_buffer.WriteOffset, IxraVoBuffer.MaxReadSize, m_doneRead, ro);
                    }
                    else if (response.Headers.ContentLength > 0)
                    {
                        // With a known length, the body is read straight into the preallocated
                        // Body, tracked by an offset and a remaining count.
                        HttpResponseStreamReadOperation ro = new HttpResponseStreamReadOperation(s, response, op, false);
                        ro.m_numBytesToRead = (int)response.Headers.ContentLength;
                        s.BeginRead(response.Body, 0, ro.m_numBytesToRead, m_doneRead, ro);
                    }
                    else
                    {
                        // With zero length there is nothing to read, so the operation completes at
                        // once with a null body.
                        s.Close();
                        op.m_response = response;
                        op.OperationDoneNotifyUser();
                    }
                }
            }
            catch (Exception e)
            {
                opException = new IxraVoHttpException(e.Message, e);    
            }

            // Completion is signaled here only on error; a successful read completes later in
            // DoneRead.
            if (opException != null)
            {
                op.Exception = opException;
                op.OperationDoneNotifyUser();
            }

        }

        /// <summary>
        /// Handles each finished read and either starts the next one or, once the body is complete,
        /// closes the stream and completes the operation; done stays true unless another read is
        /// started.
        /// </summary>
        protected void DoneRead(IAsyncResult res_)
        {
            bool done = true;
            HttpResponseStreamReadOperation ro = (HttpResponseStreamReadOperation)res_.AsyncState;
            HttpRequestResponseOperation op = ro.m_operation;
            try
            {
                int bytesRead = ro.m_stream.EndRead(res_);
                if (bytesRead > 0)
                {
                    ro.ReadBytes(bytesRead);
                }
                // In unknown-length mode, a 0-byte read marks the end of the stream, and the bytes
                // gathered so far become the body.
                if (ro.m_unknownLength)
                {
                    if (bytesRead > 0)
                    {
                        done = false;
                        // Makes room for the next chunk before reading again.
                        ro.m_buffer.EnsureCapacity(IxraVoBuffer.MaxReadSize);
                        ro.m_stream.BeginRead(ro.m_buffer.GetBytes(), ro.m_buffer.WriteOffset, IxraVoBuffer.MaxReadSize, m_doneRead, ro);
                    }
                    else
                    {
                        ro.m_response.SetBody(ro.m_buffer.GetBytes(), 0, ro.m_buffer.Size);
                    }
                }
                else if (ro.m_numBytesToRead != 0)
                {
                    if (bytesRead == 0)
                        throw new IxraVoHttpException("The connection closed before the whole body was read");
                    done = false;
                    // If ContentLength is 1000 and the first read returns 600, then
                    // m_numBytesToRead is 400 and m_offset is 600, so this read fills Body from
                    // index 600 for up to 400 bytes.
                    ro.m_stream.BeginRead(ro.m_response.Body, ro.m_offset, ro.m_numBytesToRead, m_doneRead, ro);
                }

                if (done)
                {
                    ro.m_stream.Close();
                    op.m_response = ro.m_response;
                    op.OperationDoneNotifyUser();
                }
            }
            catch (Exception e)
            {
                // Stored unwrapped, unlike the errors in the other steps.
                op.Exception = e;
                op.OperationDoneNotifyUser();
            }
        }

        /// <summary>
        /// EndOperation waits for completion and rethrows any stored error; only then is the
        /// response set on completion returned.
        /// </summary>
        public IIxraVoHttpResponse EndSendRequest(IAsyncResult res_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)res_;
            op.EndOperation();
            return op.m_response;
        }

        public void Abort(IAsyncResult res_)
        {
            HttpRequestResponseOperation op = (HttpRequestResponseOperation)res_;
            // Cancels the web request; a pending step that maps its WebException through
            // GetHttpException then reports IxraVoHttpAbortedException.
            op.m_webRequest.Abort();
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Carries one request's state across the callbacks; m_response is set only just before the
        /// success notice.
        /// </summary>
        protected class HttpRequestResponseOperation : IxraVoAsyncOperation
        {
            public IIxraVoHttpRequest m_request;
            public HttpWebRequest m_webRequest;
            public byte[] m_bytesToSend;
            public Stream m_stream;
            public IIxraVoHttpResponse m_response;

            public HttpRequestResponseOperation(IIxraVoHttpRequest request_, AsyncCallback cb_, object state_) : base(cb_, state_)
            {
                m_request = request_;
            }
        }

        /// <summary>
        /// Holds the read state for one response body in one of two modes fixed at construction: a
        /// growing buffer when the length is unknown, or an offset and remaining count into the
        /// response's Body.
        /// </summary>
        protected class HttpResponseStreamReadOperation
        {
            public Stream m_stream;
            public int m_offset;
            public int m_numBytesToRead;
            public HttpRequestResponseOperation m_operation;
            public IIxraVoHttpResponse m_response;
            public IxraVoBuffer m_buffer;
            public bool m_unknownLength = false;
            public HttpResponseStreamReadOperation(Stream stream_, IIxraVoHttpResponse response_, HttpRequestResponseOperation op_, bool unknownLength_)
            {
                m_stream = stream_;
                m_response = response_;
                m_operation = op_;
                m_unknownLength = unknownLength_;
                if (m_unknownLength)
                {
                    m_buffer = new IxraVoBuffer();
                }
            }
            /// <summary>
            /// Records bytesRead_ either in the buffer or by reducing the remaining count and
            /// advancing the offset.
            /// </summary>
            public void ReadBytes(int bytesRead_)
            {
                if (m_unknownLength)
                {
                    m_buffer.BytesPutInBuffer(bytesRead_);
                }
                else
                {
                    m_numBytesToRead -= bytesRead_;
                    m_offset += bytesRead_;
                }
            }       
        }
        #endregion
    }
}
