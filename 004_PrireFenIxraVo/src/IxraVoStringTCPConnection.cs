namespace PrireFen.IxraVo
{
    public partial class IxraVoStringTCPConnection : IxraVoProtocolTCPConnection
    {

        /// <summary>
        /// Both overloads forward true as the final argument; the second one takes no target
        /// address.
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
    }
}
