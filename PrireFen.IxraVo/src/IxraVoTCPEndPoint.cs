using System;
using System.Net;

namespace PrireFen.IxraVo
{
	/// <summary>
	/// Summary description for IxraVoTCPEndPoint.
	/// </summary>
	public class IxraVoTCPEndPoint : IIxraVoEndPoint, ICloneable
    {
        #region Attribs
        /// <summary>
        /// The end point attached to the address element.
        /// </summary>
        protected IPEndPoint m_endPoint; 

        /// <summary>
        /// The address to which this end point corresponds
        /// </summary>
        protected IxraVoInetAddress m_address;
        #endregion

        #region constructors
        /// <summary>
        /// Contructs an end point object which is associated with a remote endpoint.
        /// This is used to connect to an existing listening server at a remote destination.
        /// </summary>
        /// <param name="endPoint_">The remote end point.</param>
        public IxraVoTCPEndPoint(IPEndPoint endPoint_)
        {
            // Made this way, Address stays null.
            m_endPoint = endPoint_;
		}

        /// <summary>
        /// Copy constructor.  This constructor makes a copy of the end point.
        /// Since this element is not shared between components and can be manipulated
        /// by each component a copy of this element should be made and passed to the
        /// network to make sure it doesn't change out from under the transport layer.
        /// </summary>
        /// <param name="src_">The end point to be copied.</param>
        public IxraVoTCPEndPoint(IxraVoTCPEndPoint src_)
        {
            // The IPEndPoint instance is shared with the source, and the parent address is not
            // copied, so the clone's Address is null.
            m_endPoint = src_.m_endPoint;
        }

        /// <summary>
        /// Contructs an end point object which is associated with a remote endpoint.
        /// This is used to connect to an existing listening server at a remote destination.
        /// The socket address must be specified by an IPV4 address or port and should be in
        /// network byte order.
        /// </summary>
        /// <param name="ipAddress_">The IP address of the remote endpoint.</param>
        /// <param name="port_">The port of the remote endpoint.</param>
        public IxraVoTCPEndPoint(long ipAddress_, int port_)
        {
            // IPEndPoint takes the address as a long; values out of range throw.
            m_endPoint = new IPEndPoint(ipAddress_, port_);
        }

        /// <summary>
        /// Contructs an end point object which is associated with a remote endpoint.
        /// This is used to connect to an existing listening server at a remote destination.
        /// The socket address must be specified by an IPV4 address or port and should be in
        /// network byte order.
        /// </summary>
        /// <param name="ipAddress_">The IP address of the remote endpoint.</param>
        /// <param name="port_">The port of the remote endpoint.</param>
        public IxraVoTCPEndPoint(IPAddress ipAddress_, int port_)
        {
            m_endPoint = new IPEndPoint(ipAddress_, port_);
        }

        /// <summary>
        /// Contructs an end point object which is associated with a remote endpoint.
        /// This is used to connect to an existing listening server at a remote destination.
        /// The socket address must be specified by an IPV4 address or port and should be in
        /// network byte order. We also pass a reference to the address object, since addresses
        /// may be associated with more than one end point, and the end point is used to locate
        /// the destination.
        /// </summary>
        /// <param name="ipAddress_">The IP address of the remote endpoint.</param>
        /// <param name="port_">The port of the remote endpoint.</param>
        /// <param name="address_">The address of the parent object.</param>
        public IxraVoTCPEndPoint(IPAddress ipAddress_, int port_, IxraVoInetAddress address_)
        {
            m_endPoint = new IPEndPoint(ipAddress_, port_);
            // Kept so callers can get back to the address that produced this end point.
            m_address = address_;
		}
        #endregion

        #region Implementation of IIxraVoEndPoint
        /// <summary>
        /// Property to access the IP address object from which this
        /// end point was derived.
        /// </summary>
        public IxraVoInetAddress Address
        {
            get
            {
                return m_address;
            }
        }
        #endregion

        #region Implementation of IPv4
        /// <summary>
        /// Property to access the IP end point property.
        /// </summary>
        public IPEndPoint IPEndPoint
        {
            get
            {
                return m_endPoint;
            }
        }
        #endregion
        #region Operators and methods
        public object Clone()
        {
            return new IxraVoTCPEndPoint(this);
        }
        #endregion
    }
}
