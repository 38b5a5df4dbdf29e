/*
 * A mutable holder for HTTP request header values. Each named header is a property over its own
 * field, with no validation or cross-checks, and other headers go in a WebHeaderCollection. Values
 * are only stored: nothing here copies the named properties into Headers or sends anything.
 */
using System;
using System.Net;

namespace PrireFen.IxraVo {
  public class			IxraVoHttpRequestHeaders 
    : IIxraVoHttpRequestHeaders {

      #region Member Variables

      protected  string            m_accept;
      protected  string            m_connection;
      /// <summary>
      /// -1 marks the length as not set; the setter accepts any value, negatives included.
      /// </summary>
      protected  long              m_contentLength = -1;
      protected  string            m_contentType;
      protected  string            m_expect;
      /// <summary>
      /// Reads as DateTime's default value until it is assigned.
      /// </summary>
      protected  DateTime          m_ifModifiedSince;
      protected  string            m_referer;
      protected  string            m_transferEncoding;
      protected  string            m_userAgent;

      /// <summary>
      /// Starts as an empty collection, but the Headers setter accepts null and replaces it.
      /// </summary>
      protected  WebHeaderCollection    m_headers = new WebHeaderCollection();

      #endregion

      public                IxraVoHttpRequestHeaders() {
      
      }




      #region Methods

      #endregion


      #region Properties

      public                string     Accept {
      
        get {
        
          return m_accept;

        }
        set {
        
          m_accept = value;
        
        }

      }
      
      public                string     Connection {
      
        get {
        
          return m_connection;

        }
        set {
        
          m_connection = value;
        
        }

      }

      public                long     ContentLength {
      
        get {
        
          return m_contentLength;

        }
        set {
        
          m_contentLength = value;
        
        }

      }
      
      public                string     ContentType {
      
        get {
        
          return m_contentType;

        }
        set {
        
          m_contentType = value;
        
        }

      }
      
      public                string     Expect {
      
        get {
        
          return m_expect;

        }
        set {
        
          m_expect = value;
        
        }

      }
      
      public                DateTime    IfModifiedSince {
      
        get {
        
          return m_ifModifiedSince;

        }
        set {
        
          m_ifModifiedSince = value;
        
        }

      }
      
      public                string     Referer {
      
        get {
        
          return m_referer;

        }
        set {
        
          m_referer = value;
        
        }

      }
      
      public                string     TransferEncoding {
      
        get {
        
          return m_transferEncoding;

        }
        set {
        
          m_transferEncoding = value;
        
        }

      }
      
      public                string     UserAgent {
      
        get {
        
          return m_userAgent;

        }
        set {
        
          m_userAgent = value;
        
        }

      }

      public                WebHeaderCollection    Headers {
      
        get {
        
          return m_headers;

        }
        set {
        
          m_headers = value;
        
        }

      }
      #endregion


	}

}
