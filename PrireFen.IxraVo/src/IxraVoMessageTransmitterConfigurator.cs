using System.Xml;
using PrireFen.Tools.General;

namespace PrireFen.IxraVo
{
    public abstract class IxraVoMessageTransmitterConfigurator
    {
        public static void Configure(XmlReader reader_, IxraVoMessageTransmitter transmitter_)
        {
            // The instance built from the reader must implement IIxraVoOutboundProtocol, or the
            // cast throws.
            transmitter_.Protocol = (IIxraVoOutboundProtocol)ZensafenActivator.CreateInstance(reader_);
        }
    }
}
