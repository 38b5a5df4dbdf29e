/*
 * Sets a receiver's inbound protocol to the object ZensafenActivator creates from the given XML
 * reader. That object must implement IIxraVoInboundProtocol or the cast throws.
 */
using System.Xml;
using PrireFen.Tools.General;

namespace PrireFen.IxraVo {
    public abstract class IxraVoMessageReceiverConfigurator {
        public static void Configure(XmlReader reader_, IxraVoMessageReceiver receiver_) {
            receiver_.Protocol = (IIxraVoInboundProtocol)ZensafenActivator.CreateInstance(reader_);
        }

    }
}
