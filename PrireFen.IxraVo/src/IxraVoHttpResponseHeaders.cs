/*
 * Holds response header values that are passed in once through the constructor and exposed
 * read-only. ContentLength keeps -1 when the response announced no length, and the client uses
 * that value to choose how it reads the body. Headers holds the header collection reference as
 * given.
 */
using System;
using System.Net;

namespace PrireFen.IxraVo
{
    public class IxraVoHttpResponseHeaders : IIxraVoHttpResponseHeaders
    {
        private string m_contentEncoding;
        private long m_contentLength;
        private string m_contentType;
        private DateTime m_lastModified;
        private string m_server;
        private WebHeaderCollection m_headers;

        public IxraVoHttpResponseHeaders(string contentEncoding_, long contentLength_, string contentType_, DateTime lastModified_, string server_, WebHeaderCollection headers_)
        {
            m_contentEncoding = contentEncoding_;
            m_contentLength = contentLength_;
            m_contentType = contentType_;
            m_lastModified = lastModified_;
            m_server = server_;
            m_headers = headers_;
        }

        #region IIxraVoHttpResponseHeaders Members

        public string ContentEncoding
        {
            get
            {
                return m_contentEncoding;
            }
        }

        /// <summary>
        /// -1 means unknown, 0 means no body, and a positive value is the size the client
        /// preallocates for the body.
        /// </summary>
        public long ContentLength
        {
            get
            {
                return m_contentLength;
            }
        }

        public string ContentType
        {
            get
            {
                return m_contentType;
            }
        }

        public DateTime LastModified
        {
            get
            {
                return m_lastModified;
            }
        }

        public string Server
        {
            get
            {
                return m_server;
            }
        }

        public WebHeaderCollection Headers
        {
            get
            {
                return m_headers;
            }
        }

        #endregion
    }
}
