using System;
using System.Net;

namespace PrireFen.IxraVo
{
    /// <summary>
    /// The reply to an IxraVoHttpRequest. It also travels as the context of the message read
    /// from it.
    /// </summary>
    public class IxraVoHttpResponse : IIxraVoHttpResponse, IIxraVoTransportMessageContext
    {
        protected byte[] m_body;
        protected HttpStatusCode m_statusCode;
        protected string m_statusDescription;
        protected Version m_protocolVersion;
        protected IIxraVoHttpResponseHeaders m_headers;

        public IxraVoHttpResponse(byte[] body_, HttpStatusCode statusCode_, string statusDescription_, Version protocolVersion_, IxraVoHttpResponseHeaders headers_)
        {
            m_body = body_;
            m_statusCode = statusCode_;
            m_statusDescription = statusDescription_;
            m_protocolVersion = protocolVersion_;
            m_headers = headers_;
        }

        #region IIxraVoHttpResponse Members

        public HttpStatusCode StatusCode
        {
            get
            {
                return m_statusCode;
            }
        }

        public string StatusDescription
        {
            get
            {
                return m_statusDescription;
            }
        }

        public byte[] Body
        {
            get
            {
                return m_body;
            }
        }

        public void SetBody(byte[] bodyBytes_, int offset_, int count_)
        {
            // The slice is copied, so the caller may reuse its receive buffer.
            m_body = new byte[count_];
            Array.Copy(bodyBytes_, offset_, m_body, 0, count_);
        }

        public Version ProtocolVersion
        {
            get
            {
                return m_protocolVersion;
            }
        }

        public IIxraVoHttpResponseHeaders Headers
        {
            get
            {
                return m_headers;
            }
        }

        #endregion
    }
}
