/*
 * Describes an HTTP client surface: a request with method, version, path, body and typed headers,
 * and a client that sends it synchronously with a timeout or by an abortable Begin/End pair. The
 * response's status, version and headers are read-only.
 */
using System;
using System.Net;

namespace PrireFen.IxraVo
{
	//------------------------------------------------------------------------------------------------------
	// Interfaces begin
	//------------------------------------------------------------------------------------------------------		
	public interface IIxraVoHttpRequest
	{
		string Method { get; set; }
		Version ProtocolVersion { get; set; }
		byte[] Body { get; set;}
		IIxraVoHttpRequestHeaders Headers { get; set; }
		string RelativePath { get; set; }
	}

	public interface IIxraVoHttpRequestHeaders
	{
		string Accept { get; set; }
		string Connection { get; set; }
		long ContentLength { get; set; }
		string ContentType { get; set; }
		string Expect { get; set; }
		/// <summary>
		/// DateTime is a value type, so this header can never be null and an implementation has to
		/// choose some DateTime value to mean an unset header.
		/// </summary>
		DateTime IfModifiedSince { get; set; }
		string Referer { get; set; }
		string TransferEncoding { get; set; }
		string UserAgent { get; set; }
		WebHeaderCollection Headers { get; set; }
	}

	public interface IIxraVoHttpRequestResponseClient
	{
		IIxraVoHttpResponse SyncSendRequest(IIxraVoHttpRequest request_, int timeout_);
		IAsyncResult BeginSendRequest(IIxraVoHttpRequest request_, AsyncCallback cb_, object state_);
		IIxraVoHttpResponse EndSendRequest(IAsyncResult res_);
		/// <summary>
		/// Abort takes the IAsyncResult from BeginSendRequest, so only a request started
		/// asynchronously can be aborted through this interface.
		/// </summary>
		void Abort(IAsyncResult res_);

		bool KeepAlive { get; set; }
		bool PipeLined { get; set; }
		IWebProxy Proxy { get; set; }
	}

	public interface IIxraVoHttpResponse
	{
		HttpStatusCode StatusCode { get; }
		string StatusDescription { get; }
		byte[] Body { get; }
		void SetBody(byte[] bodyBytes_, int offset_, int count_);
		Version ProtocolVersion { get; }

		IIxraVoHttpResponseHeaders Headers { get; }
	}

	public interface IIxraVoHttpResponseHeaders
	{
		string ContentEncoding { get; }
		long ContentLength { get; }
		string ContentType { get; }
		DateTime LastModified { get; }
		string Server { get; }
		WebHeaderCollection Headers { get; }
	}
}
