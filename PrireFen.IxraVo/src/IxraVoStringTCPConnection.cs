/*
 * A TCP connection whose protocol is always a new IxraVoStringProtocol, so callers choose only the
 * loop, the name, an optional address and the enableInitialRead_ flag. The shorter constructors
 * chain to the longer ones, and the longer ones hand everything to IxraVoProtocolTCPConnection.
 */
namespace PrireFen.IxraVo
{
    public partial class IxraVoStringTCPConnection : IxraVoProtocolTCPConnection
    {

        /// <summary>
        /// Defaults enableInitialRead_ to true.
        /// </summary>
        public IxraVoStringTCPConnection(IIxraVoLoop loop_,
            IxraVoInetAddress address_,
            IxraVoID name_) : this(loop_, address_, name_, true)
        {

        }

        public IxraVoStringTCPConnection (IIxraVoLoop loop_,
            IxraVoID name_) : this(loop_, name_, true)
        {

        }

        /// <summary>
        /// Messages are IxraVoStringMessage, framed by IxraVoStringProtocol's length prefix.
        /// </summary>
        public IxraVoStringTCPConnection(IIxraVoLoop loop_,
            IxraVoInetAddress address_,
            IxraVoID name_,
            bool enableInitialRead_) : base(loop_, address_, name_, enableInitialRead_, new IxraVoStringProtocol())
        {

        }

        /// <summary>
        /// Has no address. Each constructed connection gets its own protocol instance.
        /// </summary>
        public IxraVoStringTCPConnection(IIxraVoLoop loop_,
            IxraVoID name_,
            bool enableInitialRead_) : base(loop_, name_, enableInitialRead_, new IxraVoStringProtocol())
        {

        }
    }
}
