using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;

namespace PrireFen.IxraVo
{
public class IxraVoHttpProxy : IxraVoAbstractProxy
{
	/// <summary>
	/// Constructor
	/// </summary>
	public IxraVoHttpProxy() : this(null, null)
	{
		Init();
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public IxraVoHttpProxy(IIxraVoAddress primary_)
		: this(primary_, null)
	{
		Init();
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public IxraVoHttpProxy(IIxraVoAddress primary_, IIxraVoAddress secondary_)
		: base(primary_, secondary_)
	{
		Init();
	}

	/// <summary>
	/// Copy constructor
	/// </summary>
	public IxraVoHttpProxy(IxraVoHttpProxy src_)
		: base(src_)
	{
		Init();
	}

	/// <summary>
	/// Copies the state of another layer into this one
	/// </summary>
	protected override void AssignLayer(IIxraVoLayer src_)
	{
		// The read-ahead stream is shared with the source only when it has one, so a clone sees
		// the same leftover data.
		base.AssignLayer(src_);
		IxraVoHttpProxy src = (IxraVoHttpProxy)src_;
		if (src.m_initialReadStream != null)
			m_initialReadStream = src.m_initialReadStream;
	}

	/// <summary>
	/// Init the layer
	/// </summary>
	protected void Init()
	{
		m_type             = "IxraVoHttpProxy";
		m_initialReadBuffer   = new IxraVoBuffer();
		m_doneConnect      = new AsyncCallback(DoneConnect);
		m_doneRead         = new AsyncCallback(DoneRead);
		m_doneWrite        = new AsyncCallback(DoneWrite);
	}

	protected override void Close()
	{
		base.Close();
		// Close drops the read-ahead stream, so Stream falls back to m_stream and the next CONNECT
		// reply is parsed from offset 0.
		StartOffset       = 0;
		m_initialReadStream  = null;
	}

	protected int StartOffset
	{
		get { lock (this) return m_startOffset; }
		set { lock (this) m_startOffset = value; }
	}

	/// <summary>
	/// Read stream can be one of two: if we have data in the m_initialReadBuffer,
	/// then this class abstracts the data there so that the underlying (next layer)
	/// stream is not aware that we have read ahead data.
	/// If all the data on the m_initialReadBuffer data is consumed, then m_initialReadStream
	/// will be null, and then subsequent calls to get this property will return the
	/// normal stream provided by the IxraVoIOStreamProvider layer.
	/// </summary>
	protected override IxraVoAbstractStream Stream
	{
		get
		{
			IxraVoAbstractStream rs;
			if (m_initialReadStream == null)
				rs = m_stream;
			else
				rs = m_initialReadStream;
			return rs;
		}
	}

	/// <summary>
	/// Virtual function used by Clone
	/// </summary>
	protected override IxraVoAbstractLayer CloneAbstractLayer()
	{
		return new IxraVoHttpProxy(this);
	}

	public int ReadSize
	{
		get { return m_readSize; }
		// Zero or negative values are ignored, and the previous size (256 by default) stays.
		set { if (value > 0)
				m_readSize = value; }
	}

	/// <summary>
	/// Only the TCP connect to the proxy starts here; the CONNECT request and reply are chained
	/// through DoneConnect, DoneWrite and DoneRead.
	/// </summary>
	protected override IAsyncResult BeginConnect(AsyncCallback cb_, object state_)
	{
		ConnectOperation op = new ConnectOperation(cb_, state_);
		m_nextConnector.BeginConnect(m_doneConnect, op);
		return op;
	}

	/// <summary>
	/// Construct the connection message looks like this:
	/// CONNECT host:port HTTP/1.0\r\n
	/// User-Agent: MSDotNet.IxraVo.IxraVoHttpProxy\r\n
	/// \r\n
	/// </summary>
	protected string ConstructConnectionMsg()
	{
		StringBuilder sb = new StringBuilder("CONNECT ");
		sb.Append(m_endPoint.IPEndPoint.ToString());
		sb.Append(" HTTP/1.0");
		sb.Append("\r\n");
		sb.Append("User-Agent: MSDotNet.IxraVo.IxraVoHttpProxy");
		sb.Append("\r\n\r\n");
		return sb.ToString();
	}

	protected void DoneConnect(IAsyncResult res_)
	{
		ConnectOperation op = (ConnectOperation) res_.AsyncState;
		try
		{
			op.m_endPoint    = m_nextConnector.EndConnect(res_);
			m_proxyEndPoint     = op.m_endPoint;
			string connMsg      = ConstructConnectionMsg();
			byte[] bufferToSend = Encoding.ASCII.GetBytes(connMsg);
			m_stream.BeginWrite(bufferToSend, 0, bufferToSend.Length, m_doneWrite, op);
		}
		catch (Exception ex)
		{
			LastConnectSuccess = false;
			op.Exception       = ex;
			op.OperationDoneNotifyUser();
		}
	}

	protected override IIxraVoEndPoint EndConnect(IAsyncResult res_)
	{
		ConnectOperation op = (ConnectOperation) res_;
		op.EndOperation();
		// Returns the target endpoint; the proxy's own endpoint is kept in m_proxyEndPoint.
		return m_endPoint;
	}

	protected void DoneWrite(IAsyncResult res_)
	{
		ConnectOperation op = (ConnectOperation) res_.AsyncState;
		try
		{
			m_stream.EndWrite(res_);
			m_initialReadBuffer.EnsureCapacity(m_readSize);
			// The reply starts at the current read offset, so it is saved before the read moves
			// that offset.
			StartOffset = m_initialReadBuffer.ReadOffset;
			// Nota Bene:
			// m_startOffset holds the point from where the message starts on the buffer because we do not
			// have a way of setting/resetting this attribute. ReadOffset cannot be used for this because
			// it gets changed during reads.
			m_stream.BeginRead(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize, m_doneRead, op);
		}
		catch (Exception ex)
		{
			LastConnectSuccess = false;
			op.Exception       = ex;
			op.OperationDoneNotifyUser();
		}
	}

	protected void DoneRead(IAsyncResult res_)
	{
		ConnectOperation op = (ConnectOperation) res_.AsyncState;
		try
		{
			int numBytesRead    = m_stream.EndRead(res_);
			m_initialReadBuffer.BytesPutInBuffer(numBytesRead);
			// ProcessResponse returns false after it has posted another read for more header bytes;
			// the operation completes only on true.
			if (ProcessResponse(op, numBytesRead))
			{
				m_initialReadBuffer.Clear();
				op.OperationDoneNotifyUser();
			}
		}
		catch (Exception ex)
		{
			LastConnectSuccess = false;
			op.Exception       = ex;
			op.OperationDoneNotifyUser();
		}
	}

	/// <summary>
	/// Set up the state for the new stream.
	/// </summary>
	protected bool ProcessResponse(ConnectOperation op_, int numBytesRead_)
	{
		int startIndex = StartOffset;
       // A zero-byte reply ends the handshake as a failure. Asynchronously the error goes on the
       // operation; synchronously (op_ null) it is thrown.
       if (numBytesRead_ == 0)
		{
			LastConnectSuccess = false;
			IxraVoEstablishException xEx =  new IxraVoEstablishException(
				"Read 0 byte. The HTTP proxy response is not a valid CONNECT response");
			if (op_ != null)
				op_.Exception = xEx;
			else
				throw xEx;
			return true;
		}
		int numBytesUsed    = startIndex;
		int numBytesOnBuff  = m_initialReadBuffer.ReadOffset;
		byte[] totalReadBytes = m_initialReadBuffer.GetBytes();
		// Moves the scan start back over a trailing CR, CRLF or CRLFCR so a blank line split
		// across packets is still found, e.g. "\r\n" at the end of the first packet and "\r\n" at
		// the start of the next.
		if (numBytesOnBuff > 4)
		{
			// If the proxy uses several packets to reply to the CONNECT msg,
			// leftover characters may appear in next packet(s) causing this
			// message to be broken into several parts. We are trying to match
			// the end of message, of one packet together with the beginning
			// of the next packet, to try to catch the blank line marking the
			// end of the reply message.
			if (totalReadBytes[numBytesOnBuff-3] == 0x0D &&
				totalReadBytes[numBytesOnBuff-2] == 0x0A &&
				totalReadBytes[numBytesOnBuff-1] == 0x0D)
					numBytesUsed = numBytesOnBuff - 3;
			else if (totalReadBytes[numBytesOnBuff-2] == 0x0D &&
					totalReadBytes[numBytesOnBuff-1] == 0x0A)
					numBytesUsed = numBytesOnBuff - 2;
			else if (m_initialReadBuffer[numBytesOnBuff-1] == 0x0D)
				numBytesUsed = numBytesOnBuff - 1;
			else
				numBytesUsed = numBytesOnBuff;
		}
		m_initialReadBuffer.Processed(numBytesRead_); // says, I "processed" bytes you at least put in buffer!

		bool endLineFound   = false; // End of line is denoted by a blank line (CLRFCRLF), we are to look for it!
		// Loop to ReadOffset - 3 because we need at least 4 bytes to check CRLFCRLF
		for (; numBytesUsed < m_initialReadBuffer.ReadOffset - 3; numBytesUsed++)
		{
			// Look for blank line
			if (totalReadBytes[numBytesUsed] == 0x0D &&
				totalReadBytes[numBytesUsed+1] == 0x0A &&
				totalReadBytes[numBytesUsed+2] == 0x0D &&
				totalReadBytes[numBytesUsed+3] == 0x0A)
			{
				endLineFound = true;
				break;
			}
		}

		// The length includes the four terminator bytes; the header is decoded before it is known
		// whether the terminator was found.
		string replyHeader = Encoding.ASCII.GetString(totalReadBytes, startIndex, numBytesUsed + 4 - startIndex);

		// No blank line yet: another read is posted asynchronously, or false tells the SyncConnect
		// loop to read again.
		if (!endLineFound && numBytesUsed == m_initialReadBuffer.ReadOffset - 3) // end line not found
		{
			try
			{
				if (op_ != null)
				{
					m_initialReadBuffer.EnsureCapacity(m_readSize);
					m_stream.BeginRead(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize,
						m_doneRead, op_);
				}
				return false;
			}
			catch (Exception ex)
			{
				LastConnectSuccess = false;
				if (op_ != null)
					op_.Exception = ex;
				else
					throw ex;
				return true;
			}
		}
		
		if (!replyHeader.StartsWith("HTTP/"))
		{
			LastConnectSuccess = false;
			IxraVoEstablishException ex =  new IxraVoEstablishException(
				"The HTTP proxy response is not a valid CONNECT response");
			if (op_ != null)
				op_.Exception = ex;
			else
				throw ex;
			return true;
		}

		// Index 9 is the first digit of the status in "HTTP/1.x NNN", so any 2xx counts as
		// success.
		string retCode = (replyHeader.Substring(9, 1));
		if (retCode != "2")
		{
			LastConnectSuccess = false;
			IxraVoEstablishException ex = new IxraVoEstablishException(string.Format(
				"The HTTP proxy returned failure code {0}", replyHeader.Substring(9, 3)));
			if (op_ != null)
				op_.Exception  = ex;
			else
				throw ex;
			return true;
		}
		LastConnectSuccess = true;
		IxraVoSocket nextLayerSocket = (IxraVoSocket) (((IxraVoIOStream)m_stream).IOPipe);
		if (nextLayerSocket != null)
		{
			// Make Select block
			ArrayList writeList = new ArrayList();
			writeList.Add(nextLayerSocket.Socket);
			// ESTABLISH_TIMEOUT is in microseconds for Socket.Select, so 1000000 is one second.
			// The socket is passed in the read list slot, so a non-empty list after the wait with
			// nothing to read means the proxy closed, which is treated as a failure; data is the end
			// point's (a greeting) and stays for the reads that follow.
			Socket.Select(writeList, null, null, ESTABLISH_TIMEOUT);

			if (writeList.Count != 0 && nextLayerSocket.Socket.Available == 0)
			{
				IxraVoEstablishException ex = new IxraVoEstablishException(
					"HTTP proxy could not connect to remote end point");
				if (op_ != null)
					op_.Exception = ex;
				else
					throw ex;
			}
			else
			{
				// Setup input stream for the current configuration
				if ((numBytesUsed + 4) < m_initialReadBuffer.ReadOffset)
				{
					m_initialReadStream = new IxraVoInitialReadStream(((IxraVoIOStream)m_stream).IOPipe, false);
					m_initialReadStream.SetInitialReadBuffer(m_initialReadBuffer.GetBytes(), numBytesUsed + 4, m_initialReadBuffer.ReadOffset - numBytesUsed - 4);
				}
			}
		}
		return true;
	}

	protected override IIxraVoEndPoint SyncConnect(int timeoutMilliseconds_)
	{
		// The caller's timeouts are saved so the finally block restores them whatever happens.
		int writeTimeout = m_stream.WriteTimeout;
		int readTimeout  = m_stream.ReadTimeout;
		try
		{

			// Get TCP socket to proxy
			if (timeoutMilliseconds_ == -1)
			{
				m_proxyEndPoint     = m_nextConnector.SyncConnect(timeoutMilliseconds_);

				string connMsg      = ConstructConnectionMsg();

				// No timeout for this
				m_stream.WriteTimeout = -1;
				m_stream.ReadTimeout = -1;
				byte[] bufferToSend = Encoding.ASCII.GetBytes(connMsg);
				m_stream.Write(bufferToSend, 0, bufferToSend.Length);
				m_initialReadBuffer.EnsureCapacity(m_readSize);
				StartOffset = m_initialReadBuffer.ReadOffset;
				int numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize);
				m_initialReadBuffer.BytesPutInBuffer(numBytes);
				while (!ProcessResponse(null, numBytes))
				{
					m_initialReadBuffer.EnsureCapacity(m_readSize);
					numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize);
					m_initialReadBuffer.BytesPutInBuffer(numBytes);
				}
			}
			else
			{
				// A single deadline covers connect, write and every read; CalcTimeout gives the
				// time left and uses TIMEOUT_MSG for the timeout error.
				DateTime timeoutTime = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMilliseconds_);
				m_proxyEndPoint = m_nextConnector.SyncConnect(timeoutMilliseconds_);

				string connMsg = ConstructConnectionMsg();

				byte[] bufferToSend = Encoding.ASCII.GetBytes(connMsg);
				int timeout = IxraVoTimeOutException.CalcTimeout(m_id, timeoutTime, TIMEOUT_MSG);
				m_stream.WriteTimeout = timeout;
				m_stream.Write(bufferToSend, 0, bufferToSend.Length);

				timeout = IxraVoTimeOutException.CalcTimeout(m_id, timeoutTime, TIMEOUT_MSG);
				m_stream.ReadTimeout = timeout;
				m_initialReadBuffer.EnsureCapacity(m_readSize);
				StartOffset = m_initialReadBuffer.ReadOffset;
				int numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize);
				m_initialReadBuffer.BytesPutInBuffer(numBytes);
				while (!ProcessResponse(null, numBytes))
				{
					timeout = IxraVoTimeOutException.CalcTimeout(m_id, timeoutTime, TIMEOUT_MSG);
					m_stream.ReadTimeout = timeout;
					m_initialReadBuffer.EnsureCapacity(m_readSize);
					numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, m_readSize);
					m_initialReadBuffer.BytesPutInBuffer(numBytes);
				}
			}
		}
		finally
		{
			m_stream.ReadTimeout  = readTimeout;
			m_stream.WriteTimeout = writeTimeout;
		}
		return m_endPoint;
	}

	protected int m_readSize = READ_SIZE;
	protected const int READ_SIZE = 256;
	/// <summary>
	/// Microseconds, as Socket.Select expects.
	/// </summary>
	protected const int ESTABLISH_TIMEOUT = 1000000; // one second
	static protected readonly string TIMEOUT_MSG = "IxraVoHttpProxy SyncConnect timeout";
	protected IxraVoInitialReadStream m_initialReadStream;
	protected int m_startOffset = 0; // Where the reply msg starts since this proxy can read ahead too far
									 // and leave app data on the pipe.
	protected AsyncCallback m_doneConnect = null;
	protected AsyncCallback m_doneRead    = null;
	protected AsyncCallback m_doneWrite   = null;
}
}
