/*
 * Listens for TCP connections on one address and raises OnAccept for each one with a layer config
 * whose IOPipe wraps the accepted socket. Start binds and listens, then keeps one BeginAccept
 * pending. DoneAccept completes it, notifies and re-arms, so accepts continue until Stop clears
 * m_started and closes the socket. Failures go to OnAcceptError. When the loop reports
 * InvokeRequired, both events go through the loop via the Synced* methods instead of being raised
 * directly.
 */
using System;
using System.Net;
using System.Net.Sockets;
using PrireFen.IxraVo;

namespace PrireFen.IxraVo {
    public class IxraVoTCPAcceptor : IIxraVoAcceptor {
        protected IxraVoInetAddress m_address;
        protected IxraVoSocket m_socket;
        protected IIxraVoLoop m_loop;
        protected bool m_started;
        protected AsyncCallback m_cb;
        /// <summary>
        /// Built once in the constructor and reused for every dispatched accept notification.
        /// </summary>
        protected IxraVoVoidObjectDelegate m_syncedAcceptNotifyDelegate;
        protected IxraVoID m_id;
             
        public event IxraVoAcceptDelegate OnAccept;
        public event IxraVoAcceptErrorDelegate OnAcceptError;

        public IxraVoTCPAcceptor(IxraVoID id_, IIxraVoLoop loop_, IxraVoInetAddress address_) {
            m_loop = loop_;
            m_address = address_;
            m_cb = new AsyncCallback(DoneAccept);
            m_id = id_;
            m_syncedAcceptNotifyDelegate = new IxraVoVoidObjectDelegate(SyncedAcceptNotify);
        }

        public void Start() {
            if(m_started) {
                throw new IxraVoInvalidOperationException(m_id, "Can not start an already started acceptor");
            }
            IxraVoSocket socket = m_socket = new IxraVoSocket();
            // Only the first endpoint of the address is bound. A failed bind closes the socket.
            try {
                socket.Bind(((IxraVoTCPEndPoint)m_address.GetEndPoint(0)).IPEndPoint);
            } catch {
                socket.Close();
                throw;
            }
            socket.Listen(m_address.Port);
            // m_started is set before the first BeginAccept so that DoneAccept, which ignores
            // completions while it is false, handles the result. The listening socket travels as
            // the async state.
            m_started = true;
            socket.BeginAccept(m_cb, socket);
        }

        protected void AcceptErrorNotify(Exception e_) {
	        IxraVoAcceptErrorDelegate cb = this.OnAcceptError;
	        if(null != cb) {
		        // With InvokeRequired, the loop gets only the exception, and
		        // SyncedAcceptErrorNotify reads the event again when it runs.
		        if(m_loop.InvokeRequired) {
			        m_loop.DispatchCallbackWithState(new IxraVoVoidObjectDelegate(SyncedAcceptErrorNotify), e_);
		        } else {
			        cb(this, new IxraVoAcceptErrorEventArgs(m_id, e_));
		        }
	        }
        }

        protected void SyncedAcceptErrorNotify(Object o_) {
	        IxraVoAcceptErrorDelegate cb = OnAcceptError;
	        if(null != cb) {
		        cb(this, new IxraVoAcceptErrorEventArgs(m_id, (Exception)o_));
	        }
        }

        protected void AcceptNotify(Socket socket_) {
	        IxraVoAcceptDelegate cb = this.OnAccept;
	        if(null != cb) {
		        if(m_loop.InvokeRequired) {
			        // The raw socket is passed as state and wrapped only when SyncedAcceptNotify
			        // runs, which builds the same config as the direct path below.
			        m_loop.DispatchCallbackWithState(m_syncedAcceptNotifyDelegate, socket_);
		        } else {
			        IxraVoLayerConfig cfg = new IxraVoLayerConfig();
			        cfg.IOPipe = new IxraVoSocket(socket_);
			        cb(this, new IxraVoAcceptEventArgs(m_id, cfg));
		        }
	        }
        }

        protected void SyncedAcceptNotify(Object o_) {
	        IxraVoAcceptDelegate cb = OnAccept;
	        if(null != cb) {
		        IxraVoLayerConfig cfg = new IxraVoLayerConfig();
		        cfg.IOPipe = new IxraVoSocket((Socket)o_);
		        cb(this, new IxraVoAcceptEventArgs(m_id, cfg));
	        }
        }

        /** Takes care of completing async Accept operation, continues watching for more accepts */
        protected void DoneAccept(IAsyncResult res_) {
            // Any failure in EndAccept, the handler or the re-arm is reported as an accept error.
            // The next accept is started even after a failed accept or handler.
            try {
                // When this is false, the completion is dropped without EndAccept and no further
                // accept is started.
                if(m_started) {
                    IxraVoSocket socket = (IxraVoSocket)res_.AsyncState;
                    try {
                        Socket acceptedSocket = socket.Socket.EndAccept(res_);
                        AcceptNotify(acceptedSocket);
                    } finally {
                        socket.Socket.BeginAccept(m_cb, socket);
                    }
                }
            } catch(Exception ex) {
                AcceptErrorNotify(ex);
            }
        }

        public void Stop() {
            if(!m_started) {
                throw new IxraVoInvalidOperationException(m_id, "Trying to stop an already non-running acceptor");
            }
            // The flag is cleared before Close so the pending accept that completes because of the
            // close is ignored by DoneAccept instead of being re-armed.
            m_started = false;
            m_socket.Close();
        }

        public IIxraVoLoop NetLoop {
            get {
                return m_loop;
            }
        }

        public IxraVoID ID {
            get {
                return m_id;
            }
        }
    }
}
