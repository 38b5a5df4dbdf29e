/*
 * Defines exceptions for HTTP failures and pipe failures. The HTTP exception keeps an optional
 * status code and adds it, with any inner exception, to its Message, which ToString then wraps.
 * The two pipe exceptions just pass their arguments on to the IxraVoException constructors.
 */
using System;
using System.Net;

namespace PrireFen.IxraVo
{
    public class IxraVoHttpException : Exception
    {
        #region protected fields
        /// <summary>
        /// Stays zero when a constructor without a status code is used, and Message treats zero as
        /// "no status".
        /// </summary>
        protected HttpStatusCode m_statusCode;
        #endregion
        public IxraVoHttpException(string msg_, HttpStatusCode statusCode_)
            : base(msg_)
        {
            m_statusCode = statusCode_;
        }

        public IxraVoHttpException(string msg_)
            : base(msg_)
        {
        }

        public IxraVoHttpException(string msg_, Exception innerException_)
            : base(msg_, innerException_)
        {
        }

        public IxraVoHttpException(string msg_, HttpStatusCode statusCode_, Exception innerException_)
            : base(msg_, innerException_)
        {
            m_statusCode = statusCode_;
        }

        #region Overridden Exception functions
        /// <summary>
        /// Adds the status only when it is nonzero, and the inner exception's full ToString text
        /// when one is present; for example, "timeout" with status 404 gives "timeout; HTTP status:
        /// NotFound".
        /// </summary>
        public override string Message
        {
            get
            {
                return base.Message
                    + (m_statusCode != 0 ? "; HTTP status: " + m_statusCode : "")
                    + (base.InnerException != null ? "; InnerException = " + base.InnerException.ToString() : "");
            }
        }

        /// <summary>
        /// Built on the overridden Message, so the status and inner exception text appear here too.
        /// </summary>
        public override string ToString()
        {
            return "[IxraVoHttpExcpetion : msg = " + this.Message + "]";
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// Can be set after construction, and a later set changes what Message reports.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return this.m_statusCode;
            }
            set
            {
                this.m_statusCode = value;
            }
        }
        #endregion
    }

    public class IxraVoBrokenPipeException : IxraVoException
    {
        #region Constructors
        public IxraVoBrokenPipeException(IxraVoID id_, string msg_)
            : base(id_, msg_)
        {
            //empty
        }

        public IxraVoBrokenPipeException(IxraVoID id_, string msg_, Exception innerException_)
            : base(id_, msg_, innerException_)
        {
            //empty
        }
        #endregion
    }

    /// <summary>
    /// Unlike the broken-pipe exception, this one can be raised with just a message and no id.
    /// </summary>
    public class IxraVoPipeUninitializedException : IxraVoException
    {
        #region Constructors
        public IxraVoPipeUninitializedException(string msg_)
            : base(msg_)
        {
            // empty
        }

        public IxraVoPipeUninitializedException(IxraVoID id_, string msg_)
            : base(id_, msg_)
        {
            // empty
        }
        #endregion
    }
    
}
