/*
 * Base layer for an I/O channel that guards connect, disconnect and close with two flags under
 * lock(this) and leaves the real work to abstract members. The explicit IIxraVoConnector methods
 * refuse to connect once the channel is closed, and each connect clears m_disconnected. Disconnect
 * runs the subclass's Disconnect at most once between connects. Close marks the channel closed,
 * disconnects and then calls the virtual Close hook. ConfigureLayer reopens the channel by
 * clearing both flags.
 */
using System;
using System.Net.Sockets;

namespace PrireFen.IxraVo
{
    public abstract class IxraVoIOChannelBase : IxraVoAbstractLayer,
        IIxraVoIOStreamProvider,
        IIxraVoEndPointList,
        IIxraVoConnector,
        IIxraVoEndPointSetup
    {
        protected IxraVoAbstractStream m_stream;
        protected string m_type;

        /// <summary>
        /// Both flags are read and written only under lock(this).
        /// </summary>
        protected bool m_closed = false;
        protected bool m_disconnected = false;

        protected abstract IIxraVoEndPoint EndPoint { get; set; }

        protected abstract IAsyncResult BeginConnect(AsyncCallback cb_, object state_);

        protected abstract IIxraVoEndPoint EndConnect(IAsyncResult res_);

        protected abstract IIxraVoEndPoint SyncConnect(int timeOutMilliseconds_);

        protected abstract void Disconnect();

        protected IxraVoIOChannelBase()
        {
            // Holds the concrete runtime type name, so error messages name the subclass.
            m_type = GetType().Name;
        }

        protected IxraVoIOChannelBase(IxraVoIOChannelBase src_)
        {
            m_type = GetType().Name;
        }

        /// <summary>
        /// Clearing m_closed lets a channel that was closed connect again after it is reconfigured.
        /// </summary>
        protected override void ConfigureLayer(IxraVoLayerConfig config_)
        {
            lock (this)
            {
                m_closed = false;
                m_disconnected = false;
            }
        }
        
        [IxraVoLayerDependency]
        public IxraVoAbstractStream StreamLayer
        {
            // Write-only; the stream is read back through IIxraVoIOStreamProvider.Stream.
            set { m_stream = value; }
        }

        IxraVoAbstractStream IIxraVoIOStreamProvider.Stream => m_stream;

        IIxraVoEndPoint IIxraVoEndPointSetup.EndPoint
        {
            get
            {
                return EndPoint;
            }
            set { EndPoint = value; }
        }

        void IIxraVoEndPointList.ResetEndPointList()
        {
        }

        // ReSharper disable once UnusedParameter.Global
        bool IIxraVoEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum status_)
        {
            // Returning false reports that there is no further endpoint to move to.
            return false;
        }

        // ReSharper disable once UnusedParameter.Global
        IAsyncResult IIxraVoConnector.BeginConnect(AsyncCallback cb_, object state_)
        {
            // Only the closed check and the flag reset happen under the lock. The subclass's
            // BeginConnect runs after the lock is released.
            lock (this)
            {
                if (m_closed)
                {
                    var s = "Cannot connect. " + m_type + " is closed.";                    
                    throw new IxraVoInvalidOperationException(m_id, s);
                }

                m_disconnected = false;
            }
            return BeginConnect(cb_, state_);
        }

        IIxraVoEndPoint IIxraVoConnector.EndConnect(IAsyncResult res_)
        {
            return EndConnect(res_);
        }

        IIxraVoEndPoint IIxraVoConnector.SyncConnect(int timeoutMilliseconds_)
        {
            lock (this)
            {
                if (m_closed)
                {
                    var s = "Cannot connect. " + m_type + " is closed.";                    
                    throw new IxraVoInvalidOperationException(m_id, s);
                }

                m_disconnected = false;
            }
            return SyncConnect(timeoutMilliseconds_);
        }

        void IIxraVoConnector.Close()
        {
            lock (this)
            {
                // A second Close returns here, so the disconnect and the Close hook run only once.
                if (m_closed)
                {
                    return;
                }

                m_closed = true;
                ((IIxraVoConnector)this).Disconnect();
                Close();
            }
        }

        protected virtual void Close()
        {
            
        }
        
        void IIxraVoConnector.Disconnect()
        {
            lock (this)
            {
                if (m_disconnected)
                {
                    return;
                }

                m_disconnected = true;
                // The subclass's Disconnect runs while this lock is held.
                Disconnect();
            }
        }
        
        public void Dispose()
        {
            // Calls the protected Close hook directly, so Dispose neither sets m_closed nor
            // disconnects.
            Close();
        }

        /// <summary>
        /// Carries the pipe with the async result, so completion code can reach it through IOPipe.
        /// </summary>
        protected class PipeAsyncOperation : IxraVoAsyncOperation
        {
            protected IIxraVoIOPipe m_pipe;
            
            public PipeAsyncOperation(AsyncCallback cb_, object state_, IIxraVoIOPipe pipe_) : base(cb_, state_)
            {
                m_pipe = pipe_;
            }
            
            public IIxraVoIOPipe IOPipe => m_pipe;
        }
    }
}
