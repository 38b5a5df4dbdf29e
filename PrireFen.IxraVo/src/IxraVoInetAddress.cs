using System;
using System.Net;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// Summary description for IxraVoInetAddress.
    /// </summary>
    public class IxraVoInetAddress : IIxraVoAddress, ICloneable
    {
        /// <summary>
        /// The original string for the inet address, in the "host:port" format.
        /// </summary>
        private string m_hostPort;
        
        /// <summary>
        /// The hostname from the host:port, so that it can be resolved at runtime on the network.
        /// </summary>
        private string m_host;

        /// <summary>
        /// The resolved IPHostEntry.  One can have IP, DNS or URI as the host str, and after this
        /// is resovled we should save the resolved entries.
        /// </summary>
        private IPHostEntry m_IPHostEntry;

        /// <summary>
        /// The port we're running on.  The other value portion of host:port.
        /// </summary>
        private int m_port;

        /// <summary>
        /// Constructs an inet address by resolving an IP address according to the specified
        /// string.  The string is of the form "a.b.c.d:port"
        /// </summary>
        /// <param name="hostport_">A string containing the IP address and port in
        /// "a.b.c.d:port" format.</param>
        public IxraVoInetAddress(string hostport_)
        {
            // IndexOfPort returns the position of the last ':' after any "://" scheme marker, or
            // -1; isUri is set when the string carries such a marker.
            bool isUri;
            int index = IndexOfPort(hostport_, out isUri);
            // Rejected: a plain host with no colon, or any string ending in ':' with nothing after
            // it. A URI with no port falls through and gets the default port.
            if (!isUri && index == -1 || index == hostport_.Length-1)
                throw new IxraVoException(null, "IxraVoInetAddress.<ctor>(): '" +
                    hostport_ + "' is not a legal hostport string.");

            m_hostPort = hostport_;
            // An index of 0 means the string starts with ':', which leaves the whole string as the
            // host.
            if (index > 0)
                m_host = hostport_.Substring(0, index);
            else
                m_host = hostport_;

            string addr = m_host;
            bool isHostName = true;
            IPAddress ipAddr;
            if (isUri)
            {
                addr = new Uri(m_host).Host;
            }
            else if (addr[0] > '0' && addr[0] < '3' && IPAddress.TryParse(addr, out ipAddr))
            {
                // case of an IP address - We resolve by name
                // A reverse lookup on the address; it can throw when the address has no DNS entry,
                // which aborts construction.
                m_IPHostEntry = Dns.GetHostByAddress(ipAddr);
                isHostName = false;
            }

            // Name resolution runs for every URI and for every host not treated as a literal
            // address above.
            if (isHostName) // If hostname, always try to resolve
                m_IPHostEntry = Dns.Resolve(addr);

            // The port text is everything after the last colon; "host:8080" gives 8080, and
            // non-numeric text makes int.Parse throw.
            if (index != -1)
                m_port = int.Parse(hostport_.Substring(index+1));
            else
                m_port = 80; // Default http
        }

        /// <summary>
        /// Only a colon after the scheme marker is searched, so the ':' in "http:" is never taken
        /// as the port separator.
        /// </summary>
        private int IndexOfPort(string hostport_, out bool isUri_)
        {
            const string startUri = "://";
            int indexOfUriStart = hostport_.IndexOf(startUri);
            int index = -1;
            if (indexOfUriStart > 0)
            {
                isUri_ = true;
                // Offset relative to the text after "://"; it is shifted back to a position in the
                // full string below.
                int result = hostport_.Substring(indexOfUriStart+startUri.Length).LastIndexOf(":");

                // A result of 0 (a colon right after "://") is treated as no port.
                if (result > 0)
                    index = result + indexOfUriStart + startUri.Length;
            }
            else
            {
                isUri_ = false;
                index = hostport_.LastIndexOf(":");
            }
            return index;
        }

        /// <summary>
        /// Constructs an inet address by resolving an IP address according to the specified
        /// strings. 
        /// </summary>
        /// <param name="addr_">The IP address of the destination.</param>
        /// <param name="port_">The port of the destination.</param>
        public IxraVoInetAddress(string addr_, int port_)
        {
            m_host = addr_;
            m_hostPort = addr_ + ":" + port_;
            string addr = m_host;
            // The same "://" test as the single-string constructor, so URIs are resolved by their
            // host part.
            if (addr_.IndexOf("://") > 0)
            {
                addr = new Uri(m_host).Host;
            }
            // Always a forward lookup, even for a literal address string.
            m_IPHostEntry = Dns.Resolve(addr);
            m_port = port_;
        }
        
        /// <summary>
        /// Copy constructor.  This constructor makes a deep copy of the inet
        /// address element.  Since this element is not shared between components
        /// and can be manipulated by each component a copy of this element should
        /// be made and passed to the network to make sure it doesn't change out
        /// from under the transport layer.
        /// </summary>
        /// <param name="src_">The element to be copied.</param>
        public IxraVoInetAddress(IxraVoInetAddress src_)
        {
            m_hostPort = src_.m_hostPort;
            m_host = src_.m_host;
            // The resolved entry is shared with the source, not re-resolved.
            m_IPHostEntry = src_.m_IPHostEntry;
            m_port = src_.m_port;
        }

        /// <summary>
        /// This method clones the IxraVoInetAddress object by making a deep copy.
        /// </summary>
        /// <returns>A copy of the IxraVoInetAddress object.</returns>
        public object Clone()
        {
            return new IxraVoInetAddress(this);
        }

        #region Implementation of IIxraVoAddress
        /// <summary>
        /// Property to get the host name for this object. 
        /// </summary>
        public string HostName
        {
            get
            {
                return m_host;
            }
        }

        /// <summary>
        /// Property to get the port for this object. 
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
        }

        /// <summary>
        /// Property to get the number of end points associated with this
        /// address - Due to multi-homing or the use of DNS, there can be
        /// more than one.
        /// </summary>
        public int EndPointCount
        {
            get
            {
                // Throws if the host was never resolved, which the constructors shown do not allow
                // to happen.
                return m_IPHostEntry.AddressList.Length;
            }
        }

        /// <summary>
        /// Method to get the specified endpoint associated with this
        /// address.  Each address can be associated with more than
        /// one end point, and they are enumerable from 0 to
        /// NumberOfEndPoints-1.
        /// </summary>
        /// <param name="index_">The desired end point.</param>
        /// <returns>The desired end point.</returns>
        public IIxraVoEndPoint GetEndPoint(int index_)
        {
            // Only the upper bound is checked; a negative index reaches the array and throws.
            if (index_ >= EndPointCount)
                return null;
            // Each call builds a new end point object that keeps a reference back to this address.
            return new IxraVoTCPEndPoint(m_IPHostEntry.AddressList[index_], m_port, this);
        }
        #endregion

        #region IPv4 only methods 
        /// <summary>
        /// Method to get the number of end points associated with this
        /// address - Due to multi-homing or the use of DNS, there can be
        /// more than one.
        /// </summary>
        [Obsolete("version 2.0: Use EndPointCount property instead")]
        public int NumberOfResolvedAddresses
        {
            get
            {
                return EndPointCount;
            }
        }

        /// <summary>
        /// Method to get the specified endpoint associated with this
        /// address.  Each address can be associated with more than
        /// one end point, and they are enumerable from 0 to
        /// NumberOfResovledAddresses-1.
        /// </summary>
        /// <param name="index_">The desired end point.</param>
        /// <returns>The desired end point.</returns>
        [Obsolete("version 2.0: Use GetEndPoint method instead")]
        public IPEndPoint EndPoint(int index_)
        {
            // No bounds check here, unlike GetEndPoint; an out-of-range index throws.
            return new IPEndPoint(m_IPHostEntry.AddressList[index_],m_port);
        }

        #endregion

        /// <summary>
        /// Method to put the description of this object into a string.
        /// </summary>
        /// <returns>The host:port string of this object.</returns>
        public override string ToString()
        {
            return m_hostPort;
        }

        /// <summary>
        /// Returns the hash code of the host:port string.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal host:port strings give equal hashes, even when they resolved to different
            // entries.
            return m_hostPort.GetHashCode();
        }
   }
}
