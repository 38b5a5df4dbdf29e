/*
 * Stream layer that forwards synchronous and asynchronous reads and writes to an IIxraVoIOPipe,
 * and tracks whether it owns that pipe. Ownership decides disposal: Close disposes the pipe only
 * when m_ownPipe is set. Copies made by the copy constructor or Clone share the pipe without
 * owning it, and AssignLayer moves ownership across. The pipe can be set at construction, through
 * IOPipe, or from a layer config.
 */
using System;
using System.Net.Sockets;
namespace PrireFen.IxraVo {
    public class IxraVoIOStream : IxraVoAbstractStream {
        protected IIxraVoIOPipe m_pipe;
        public IxraVoIOStream() : this(null, true) {
        }

        /// <summary>
        /// Defaults to true. The parameterless constructor passes a null pipe with ownership on, so
        /// a pipe later set through IOPipe is owned.
        /// </summary>
        protected bool m_ownPipe = true;
        public IxraVoIOStream(IxraVoIOStream src_) {
            m_pipe = src_.m_pipe;
            m_ownPipe = false;
        }

        public IxraVoIOStream(IIxraVoIOPipe pipe_, bool ownPipe_) {
            m_pipe = pipe_;
            m_ownPipe = ownPipe_;
        }

        protected override void AssignLayer(IIxraVoLayer src_) {
            IxraVoIOStream other = (IxraVoIOStream)src_;
            m_pipe = other.m_pipe;
	        // Unlike the copy constructor, assignment takes over the other stream's ownership of the
	        // shared pipe, so only one of them disposes it.
	        m_ownPipe = other.m_ownPipe;
	        other.m_ownPipe = false;
        }

        public IIxraVoIOPipe IOPipe {
            get {
                return m_pipe;
            }
            set {
                // Close runs first so an owned old pipe is disposed before it is replaced. The
                // ownership flag is left as it was and applies to the new pipe.
                this.Close();
                m_pipe = value;
            }
        }

        public bool OwnPipe {
            get {
                return m_ownPipe;
            }
            set {
                m_ownPipe = value;
            }
        }

        public override void Close() {
            // A pipe that does not implement IDisposable is left untouched, and m_pipe itself is
            // not cleared.
            if(m_ownPipe && (null != m_pipe)) {
                IDisposable disp = m_pipe as IDisposable;
		        if(null != disp) {
			        disp.Dispose();
		        }
	        }
        }
        public override Object Clone() {
            return new IxraVoIOStream(this);
        }

        protected override void ConfigureLayer(IxraVoLayerConfig config_) {
            // A config without a pipe leaves the current one in place.
            if(null != config_.IOPipe) {
		        this.IOPipe = config_.IOPipe;
	        }
        }

        public override IAsyncResult BeginWrite(Byte[] buffer_, Int32 offset_, Int32 count_, AsyncCallback cb_, Object state_) {
            if(null == m_pipe) {
                throw new IxraVoPipeUninitializedException(m_id, "Cannot write. Pipe is uninitialized.");
            }
            return m_pipe.BeginWrite(buffer_, offset_, count_, cb_, state_);
        }

        public override void EndWrite(IAsyncResult res_) {
	        m_pipe.EndWrite(res_);
        }

        public override IAsyncResult BeginRead(Byte[] buffer_, Int32 offset_, Int32 count_, AsyncCallback cb_, Object state_) {
            if(null == m_pipe) {
                throw new IxraVoPipeUninitializedException(m_id, "Cannot read. Pipe is uninitialized.");
            }
            return m_pipe.BeginRead(buffer_, offset_, count_, cb_, state_);
        }

        public override int EndRead(IAsyncResult res_) {
            return m_pipe.EndRead(res_);
        }

        public override void Write(Byte[] buffer_, Int32 offset_, Int32 size_) {
            if(null == this.m_pipe) {
                throw new IxraVoPipeUninitializedException(m_id, "Cannot write. Pipe is uninitialized.");
            }
            // The synchronous calls pass the stream's write and read timeouts on to the pipe.
            m_pipe.SyncWrite(buffer_, offset_, size_, m_writeTimeout);
        }

        public override Int32 Read(Byte[] buffer_, Int32 offset_, Int32 size_) {
	        if(null == m_pipe) {
                throw new IxraVoPipeUninitializedException(m_id, "Cannot read. Pipe is uninitialized.");
            }
	        return m_pipe.SyncRead(buffer_, offset_, size_, m_readTimeout);
        }
    }
}
