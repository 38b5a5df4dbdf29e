/*
 * Holds the method, protocol version, headers, body and relative path of an outgoing HTTP request,
 * with plain get and set access to each. The full constructor and the RelativePath setter both
 * normalize the path through CheckRelativePath, so the stored path is either null or starts with
 * '/'.
 */
using System;

namespace PrireFen.IxraVo
{
    public class IxraVoHttpRequest : IIxraVoHttpRequest, IIxraVoTransportMessageContext
    {
        protected string m_method;
        protected string m_relativePath;
        protected Version m_protocolVersion;
        protected IIxraVoHttpRequestHeaders m_headers;
        protected byte[] m_body;

        /// <summary>
        /// Leaves every field null; callers fill them in through the setters.
        /// </summary>
        public IxraVoHttpRequest()
        {
			
        }
		
        public IxraVoHttpRequest(string method_, Version protocolVersion_, IIxraVoHttpRequestHeaders headers_, string relativePath_)
        {
            m_method = method_;
            m_headers = headers_;
            m_protocolVersion = protocolVersion_;
            m_relativePath = relativePath_;
            CheckRelativePath(ref m_relativePath);
        }
		
        /// <summary>
        /// Adds a missing leading '/': "a/b" becomes "/a/b", an empty string becomes "/", and null
        /// stays null. It takes ref so the field is updated in place.
        /// </summary>
        protected void CheckRelativePath(ref string relativePath_)
        {
            if (relativePath_ != null && !relativePath_.StartsWith("/"))
                relativePath_ = "/" + relativePath_;
        }

        #region IIxraVoHttpRequest Members

        public string Method
        {
            get
            {
                return m_method;
            }
            set
            {
                m_method = value;
            }
        }
        public Version ProtocolVersion
        {
            get
            {
                return m_protocolVersion;
            }
            set
            {
                m_protocolVersion = value;
            }
        }

        public IIxraVoHttpRequestHeaders Headers
        {
            get
            {
                return m_headers;
            }
            set
            {
                m_headers = value;
            }
        }

        public byte[] Body
        {
            get
            {
                return m_body;
            }
            set
            {
                m_body = value;
            }
        }

        public string RelativePath
        {
            get
            {
                return m_relativePath;
            }
            set 
            {                
                m_relativePath = value;
                CheckRelativePath(ref m_relativePath);
            }
        }
        #endregion
    }
}
