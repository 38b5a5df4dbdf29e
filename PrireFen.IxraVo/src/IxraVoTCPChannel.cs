using System;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// Connects an IxraVoSocket to the end point the address selector chose and hands the socket
    /// to the IO stream below as its pipe. A socket serves one connection: each connect after the
    /// first one starts on a new socket, and the stream closes the old one.
    /// </summary>
    public class IxraVoTCPChannel : IxraVoIOChannelBase
    {
        protected IxraVoTCPEndPoint m_endPoint;
        protected IxraVoSocket m_socket;
        protected bool m_socketUsed;
        protected AsyncCallback m_doneConnect;

        public IxraVoTCPChannel() : base()
        {
            m_doneConnect = new AsyncCallback(DoneConnect);
        }

        protected override IxraVoAbstractLayer CloneAbstractLayer()
        {
            return new IxraVoTCPChannel();
        }

        /// <summary>
        /// Runs after StreamLayer is set, so the stream gets its socket here and the connection
        /// finds it once the chain is configured.
        /// </summary>
        protected override void ConfigureLayer(IxraVoLayerConfig config_)
        {
            base.ConfigureLayer(config_);
            lock (this)
            {
                // An accepted connection comes with its socket, which the stream already holds.
                IxraVoSocket accepted = config_.IOPipe as IxraVoSocket;
                if (accepted != null)
                {
                    m_socket = accepted;
                    m_socketUsed = true;
                }
                else if (m_socket == null || m_socket.IsClosed)
                {
                    NewSocket();
                }
            }
        }

        protected void NewSocket()
        {
            m_socket = new IxraVoSocket(m_id);
            m_socketUsed = false;
            // The stream owns the pipe, so setting a new one closes the previous socket.
            ((IxraVoIOStream) m_stream).IOPipe = m_socket;
        }

        /// <summary>
        /// The socket for the next connect, and the end point it goes to.
        /// </summary>
        protected IxraVoSocket SocketToConnect()
        {
            lock (this)
            {
                if (m_endPoint == null)
                {
                    throw new IxraVoInvalidOperationException(m_id, "Cannot connect. " + m_type + " has no end point.");
                }
                if (m_socketUsed || m_socket.IsClosed)
                {
                    NewSocket();
                }
                m_socketUsed = true;
                return m_socket;
            }
        }

        //--IxraVoIOChannelBase

        protected override IIxraVoEndPoint EndPoint
        {
            get
            {
                return m_endPoint;
            }
            set
            {
                m_endPoint = (IxraVoTCPEndPoint) value;
            }
        }

        protected override IAsyncResult BeginConnect(AsyncCallback cb_, object state_)
        {
            IxraVoSocket socket = SocketToConnect();
            PipeAsyncOperation op = new PipeAsyncOperation(cb_, state_, socket);
            socket.BeginConnect(m_endPoint, m_doneConnect, op);
            return op;
        }

        protected void DoneConnect(IAsyncResult res_)
        {
            PipeAsyncOperation op = (PipeAsyncOperation) res_.AsyncState;
            IxraVoSocket socket = (IxraVoSocket) op.IOPipe;
            try
            {
                socket.EndConnect(res_);
            }
            catch (Exception e)
            {
                // A socket whose connect failed is not used again.
                socket.Close();
                op.Exception = e;
            }
            op.OperationDoneNotifyUser();
        }

        protected override IIxraVoEndPoint EndConnect(IAsyncResult res_)
        {
            PipeAsyncOperation op = (PipeAsyncOperation) res_;
            op.EndOperation();
            return m_endPoint;
        }

        protected override IIxraVoEndPoint SyncConnect(int timeOutMilliseconds_)
        {
            IxraVoSocket socket = SocketToConnect();
            try
            {
                socket.SyncConnect(m_endPoint, timeOutMilliseconds_);
            }
            catch (Exception)
            {
                socket.Close();
                throw;
            }
            return m_endPoint;
        }

        protected override void Disconnect()
        {
            lock (this)
            {
                if (m_socket != null)
                {
                    m_socket.Close();
                }
            }
        }

        /// <summary>
        /// Closing also closes the stream, which disposes the socket it owns.
        /// </summary>
        protected override void Close()
        {
            if (m_stream != null)
            {
                m_stream.Close();
            }
        }
    }
}
