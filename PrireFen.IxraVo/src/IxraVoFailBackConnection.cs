/*
 * Builds a separate copy of a layer chain whose address lists keep only their primary address, and
 * raises OnConnect each time that copy reports the ESTABLISHED state. The constructor clones every
 * layer and trims the address lists on the clones. It then rebuilds the chain under a config
 * carrying connName_ and looks up the connector and status layers in it. Start and Stop change the
 * connection state under a lock on this object, and Start connects only once until Stop is called.
 */
using System;
using System.Collections;

namespace PrireFen.IxraVo
{
    public class IxraVoFailBackConnection {

        public delegate void FailBackConnectDelegate(object sender_, IxraVoConnectionLayerEventArgs args_);
        public event FailBackConnectDelegate OnConnect;

        protected bool m_started;
        protected bool m_disconnected;
        protected IIxraVoLayer m_headLayer;
        protected IIxraVoConnector m_connector;
        protected IIxraVoConnectionStatus m_connStatus;

        public IxraVoFailBackConnection(string connName_, IIxraVoLayer headLayer_) {

            m_started = false;
            m_disconnected = false;


            IxraVoLayerConfig config = new IxraVoLayerConfig();
            config.ID = new IxraVoID(connName_);

            IIxraVoLayer layer = headLayer_;
            ArrayList layers = new ArrayList();

            while (layer != null) {

                // The address list is trimmed on the clone, and the walk continues along the
                // original layer's NextLayer.
                IIxraVoLayer clone = (IIxraVoLayer)layer.Clone();
                IIxraVoAddressList addressList = clone as IIxraVoAddressList;
                if (addressList != null) {

                    IIxraVoAddress primary = addressList.Primary;
                    // Primary is read before Clear and set back afterwards, so the trimmed list
                    // keeps the primary address.
                    addressList.Clear();
                    addressList.Primary = primary;
                }
                layers.Add(clone);
                layer = layer.NextLayer;
            }

            m_headLayer = IxraVoLayerUtils.BuildAndConfigureChain(config, (IIxraVoLayer[])layers.ToArray(typeof(IIxraVoLayer)));
            m_connector = (IIxraVoConnector)m_headLayer.FindFirstImplementation(typeof(IIxraVoConnector));
            m_connStatus = (IIxraVoConnectionStatus)m_headLayer.FindFirstImplementation(typeof(IIxraVoConnectionStatus));

            // The handler fires for each ESTABLISHED state reported, not only the first.
            m_connStatus.OnState += new IxraVoConnectionLayerStateDelegate(ConnStatusOnState);

        }

        public void Start() {
            lock (this) {
                if (!m_started) {

                    m_started = true;
                    m_connector.BeginConnect(null, null);

                    // Cleared so that a later Stop disconnects again.
                    m_disconnected = false;
                }
            }
        }

        public void Stop() {
            lock (this) {
                if (!m_disconnected) {

                    m_disconnected = true;
                    // Resetting m_started lets a following Start connect again.
                    m_started = false;
                    m_connector.Disconnect();
                }

            }
        }

        public IxraVoConnectionLayerStateEnum State { get { return m_connStatus.State; } }

        void ConnStatusOnState(object sender_, IxraVoConnectionLayerEventArgs args_) {

            if (args_.State == IxraVoConnectionLayerStateEnum.ESTABLISHED) {

                if (OnConnect != null)
                    OnConnect(this, args_);
            }
        }

    }
}
