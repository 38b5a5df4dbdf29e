using System;
using System.Net;

namespace PrireFen.IxraVo {
  public class			IxraVoHttpRequestHeaders 
    : IIxraVoHttpRequestHeaders {

      #region Member Variables

      protected  string            m_accept;
      protected  string            m_connection;
      /// <summary>
      /// -1 marks the content length as unset, since 0 is a valid length.
      /// </summary>
      protected  long              m_contentLength = -1;
      protected  string            m_contentType;
      protected  string            m_expect;
      /// <summary>
      /// When never set, this stays default(DateTime), which is DateTime.MinValue.
      /// </summary>
      protected  DateTime          m_ifModifiedSince;
      protected  string            m_referer;
      protected  string            m_transferEncoding;
      protected  string            m_userAgent;

      /// <summary>
      /// This starts as an empty collection. The Headers setter can replace it with another
      /// instance, or with null.
      /// </summary>
      protected  WebHeaderCollection    m_headers = new WebHeaderCollection();

      #endregion

      public                IxraVoHttpRequestHeaders() {
      
      }




      #region Methods

      #endregion


      #region Properties

      /// <summary>
      /// The typed properties are separate from Headers. Setting one never adds an entry to that
      /// collection. The setters store values as given, with no validation.
      /// </summary>
      public                string     Accept {
      
        get {
        
          string accept = m_accept;
        
          return accept;

        }
        set {
        
          m_accept = value;
        
        }

      }
      
      public                string     Connection {
      
        get {
        
          string connection = m_connection;
        
          return connection;

        }
        set {
        
          m_connection = value;
        
        }

      }

      public                long     ContentLength {
      
        get {
        
          long contentLength = m_contentLength;
        
          return contentLength;

        }
        set {
        
          m_contentLength = value;
        
        }

      }
      
      public                string     ContentType {
      
        get {
        
          string contentType = m_contentType;
        
          return contentType;

        }
        set {
        
          m_contentType = value;
        
        }

      }
      
      public                string     Expect {
      
        get {
        
          string expect = m_expect;
        
          return expect;

        }
        set {
        
          m_expect = value;
        
        }

      }
      
      public                DateTime    IfModifiedSince {
      
        get {
        
          DateTime ifModifiedSince = m_ifModifiedSince;
        
          return ifModifiedSince;

        }
        set {
        
          m_ifModifiedSince = value;
        
        }

      }
      
      public                string     Referer {
      
        get {
        
          string referer = m_referer;
        
          return referer;

        }
        set {
        
          m_referer = value;
        
        }

      }
      
      public                string     TransferEncoding {
      
        get {
        
          string transferEncoding = m_transferEncoding;
        
          return transferEncoding;

        }
        set {
        
          m_transferEncoding = value;
        
        }

      }
      
      public                string     UserAgent {
      
        get {
        
          string userAgent = m_userAgent;
        
          return userAgent;

        }
        set {
        
          m_userAgent = value;
        
        }

      }

      /// <summary>
      /// The getter returns the live collection, not a copy, so changes made through it apply to
      /// these headers.
      /// </summary>
      public                WebHeaderCollection    Headers {
      
        get {
        
          WebHeaderCollection headers = m_headers;
        
          return headers;

        }
        set {
        
          m_headers = value;
        
        }

      }
      #endregion


	}

}
