using System;

namespace PrireFen.IxraVo {
    /// <summary>
    /// Relays bytes between an IO pipe and an offline connection, reading the pipe in 1000-byte
    /// chunks.
    /// </summary>
    public class IxraVoSimpleOffLineConnectionLayer : IxraVoAbstractLayer, IIxraVoConnectionStatus {
        protected IIxraVoOfflineConnection m_connection;

        protected IIxraVoIOPipe m_pipe;
        protected AsyncCallback m_readCallback;
        public IxraVoSimpleOffLineConnectionLayer(IIxraVoOfflineConnection connection_) {
            m_connection = connection_;
            m_readCallback = new AsyncCallback(ReadCallback);
        }

        protected override IxraVoAbstractLayer CloneAbstractLayer() {
            // A clone gets a new connection from CreateNew rather than sharing this one.
            return new IxraVoSimpleOffLineConnectionLayer(m_connection.CreateNew());
        }

        protected override void ConfigureLayer(IxraVoLayerConfig config_) {
            m_pipe = config_.IOPipe;
            // Without a pipe no read is started, but the connection events are still hooked.
            if(null != m_pipe) {
		        Byte[] buffer = new Byte[1000];
		        m_pipe.BeginRead(buffer, 0, 1000, m_readCallback, buffer);
	        }
	        m_connection.OnData += new IxraVoOfflineResponseDelegate(Response);
	        m_connection.OnDisconnect += new IxraVoVoidVoidDelegate(Disconnect);
        }

        public event IxraVoConnectionLayerStateDelegate OnState;

        #region IIxraVoConnectionStatus Members

        /// <summary>
        /// Always reports ESTABLISHED; OnState is never raised here.
        /// </summary>
        IxraVoConnectionLayerStateEnum IIxraVoConnectionStatus.State {
            get {
                return IxraVoConnectionLayerStateEnum.ESTABLISHED;
            }
        }

        #endregion

        protected void ReadCallback(IAsyncResult res_) {
            int len = m_pipe.EndRead(res_);
            Byte[] buffer = (Byte[])res_.AsyncState;
	        m_connection.DataToConnection(buffer, 0, len);
	        // Each read that got bytes re-arms the next one with the same buffer, so the buffer must
	        // not be kept by the connection after DataToConnection returns. A read of 0 bytes is
	        // the end of the pipe's data and ends reading.
	        if(len > 0) {
		        m_pipe.BeginRead(buffer, 0, 1000, m_readCallback, buffer);
	        }
        }
        protected void Response(Byte[] bytes_, Int32 start_, Int32 length_) {
	        // Responses are written synchronously with a 1000 ms timeout.
	        m_pipe.SyncWrite(bytes_, start_, length_, 1000);
        }
        protected void Disconnect() {
	        m_pipe.Close();
        }
    }
}
