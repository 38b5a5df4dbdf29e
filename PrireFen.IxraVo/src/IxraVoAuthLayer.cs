/*
 * Runs the client side of a text-based authentication handshake on top of a lower connector and a
 * stream, both injected through the dependency setters. After the lower connect it reads the
 * server's version list and answers with the client version. It then reads an ID message naming
 * the peer and its mechanisms, picks a registered mechanism, and sends its first token. Last, it
 * exchanges messages until success or an error. SyncConnect does these steps in line under one
 * overall deadline, while BeginConnect chains the same steps through callbacks that share an
 * AuthAsyncOperation. Both paths share m_initialReadBuffer, m_selectedAuthMech and m_authSession,
 * which ProcessAuthListMessage sets before any exchange message needs them.
 */
namespace PrireFen.IxraVo
{
	using System;
	using System.Threading;
	using System.Text;
	using System.Collections;

	public class IxraVoAuthLayer : IxraVoAbstractLayer, IIxraVoConnector, IIxraVoAuthenticator
	{
		/// <summary>
		/// Created by ProcessAuthListMessage from the selected mechanism; it stays null until an ID
		/// message names a registered mechanism, and AuthContext returns null until then.
		/// </summary>
		protected IxraVoAbstractAuthSession m_authSession;
		/// <summary>
		/// Keyed by mechanism Name, so adding a second mechanism with the same name replaces the
		/// first.
		/// </summary>
		protected Hashtable m_authList;
		/// <summary>
		/// Used by CreateAuthMessage and ProcessExchangeMessage to encode and decode tokens, so it
		/// must be set by ProcessAuthListMessage first.
		/// </summary>
		protected IIxraVoAuthMechanism      m_selectedAuthMech;
		
		protected IIxraVoConnector       m_connector;
		protected IxraVoAbstractStream   m_stream;
		/// <summary>
		/// One buffer reused for every handshake read; GetMessageFromBuffer marks each read's bytes
		/// as filled and then as processed.
		/// </summary>
		protected IxraVoBuffer           m_initialReadBuffer;
		
		protected static readonly String TIMEOUT_MSG = "Authentication SyncConnect timed out";
		
		#region non-public members
		
		// async callbacks
		private AsyncCallback connectConnectCallback;
		private AsyncCallback connectReadCallback;
		private AsyncCallback connectWriteCallback;
		private AsyncCallback authListReadCallback;
		
		private AsyncCallback writeReadCallback;
		private AsyncCallback writeWriteCallback;
		
		/// <summary>
		/// Carries the lower connector's endpoint and the handshake status from one callback to the
		/// next, and is also the IAsyncResult handed to the caller, which EndConnect casts back.
		/// </summary>
		protected class AuthAsyncOperation: IxraVoAsyncOperation 
		{
			public IIxraVoEndPoint            m_endPoint;
			public IxraVoAuthStatusEnum m_status;
			
			public AuthAsyncOperation(AsyncCallback cb_, Object state_) : base(cb_, state_)
			{
			}
		}
		
		#endregion
		
		/// <summary>
		/// Set by Close; once true, every connect call throws until ConfigureLayer clears it.
		/// </summary>
		protected bool m_disposed;
		/// <summary>
		/// Lets Disconnect reach the lower connector only once; each connect call clears it again.
		/// </summary>
		protected bool m_disconnected;
		
		public IxraVoAuthLayer()
		{
			Init();
		}
		
		/// <summary>
		/// The callbacks are built once here, so every async step reuses the same delegates.
		/// </summary>
		protected void Init()
		{
			connectConnectCallback = new AsyncCallback(OnConnectConnectCompleted);
			writeWriteCallback = new AsyncCallback(OnWriteWriteCompleted);
			
			connectWriteCallback = new AsyncCallback(OnConnectWriteCompleted);
			connectReadCallback = new AsyncCallback(OnConnectReadCompleted);
			authListReadCallback = new AsyncCallback(OnAuthListReadCompleted);
			
			writeReadCallback = new AsyncCallback(OnWriteReadCompleted);
			
			m_initialReadBuffer = new IxraVoBuffer(); 
			m_authList = new Hashtable(5);
		}
		
		/// <summary>
		/// The lower connector that is connected, closed and disconnected beneath this layer; it
		/// must be set before any connect.
		/// </summary>
		[IxraVoLayerDependency]
		public IIxraVoConnector NextConnector
		{ 
			set
			{
				m_connector = value;
			}
		}
		
		[IxraVoLayerDependency]
		public IxraVoAbstractStream Stream
		{ 
			set
			{
				m_stream = value;
			}
		}
		
		/// <summary>
		/// Clears both flags, so a layer that was closed can connect again after it is configured.
		/// </summary>
		protected override void ConfigureLayer(IxraVoLayerConfig config_)
		{
			lock(this)
			{
				m_disconnected = false;
				m_disposed = false;
			}
		}

		/// <summary>
		/// The clone comes from the constructor, so it starts with an empty mechanism list and no
		/// connector or stream.
		/// </summary>
		protected override IxraVoAbstractLayer CloneAbstractLayer()
		{
			return new IxraVoAuthLayer();
			
		}
		
		#region IIxraVoConnector Implementation
		
		/// <summary>
		/// endTime is fixed once at the start, and each later read or write gets its timeout from
		/// CalcTimeout against it. With timeout_ 5000 set at time T, every step is measured against
		/// T+5000, so time spent in the lower connect and earlier reads shrinks what later steps
		/// get.
		/// </summary>
		public IIxraVoEndPoint SyncConnect(Int32 timeout_)
		{
			lock(this)
			{
				if(m_disposed)
				{
					throw new IxraVoInvalidOperationException(m_id, "Cannot connect. IxraVoAuthLayer is closed.");
				}
				else
				{
					m_disconnected = false;
				}
			}
			
			// Saved so the finally block can return the stream to the caller's timeouts, even when
			// a step throws.
			Int32 oldWriteTimeout = m_stream.WriteTimeout;
			Int32 oldReadTimeout = m_stream.ReadTimeout;

			IIxraVoEndPoint endPoint = null;

			DateTime endTime = DateTime.Now;
			
			if(timeout_ != Timeout.Infinite)
			{
				endTime += TimeSpan.FromMilliseconds(timeout_);
			}
			
			try
			{
				// The lower connector gets the full timeout_, although the clock for endTime is
				// already running.
				endPoint = m_connector.SyncConnect(timeout_);
			
				Int32 numBytes;
				String message;
				String errorMsg;
				
				if(timeout_ == Timeout.Infinite)
				{
					// Set to infinite explicitly, because the saved values may be finite.
					m_stream.WriteTimeout = Timeout.Infinite;
					m_stream.ReadTimeout = Timeout.Infinite;
				}
				else
				{
					m_stream.ReadTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
				}
							
				// Each Read result is decoded and handled as one whole protocol message.
				numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, 
					IxraVoBuffer.MaxReadSize);				
				message = GetMessageFromBuffer(numBytes);				
				
				errorMsg = null;
				byte[] msgOut = ProcessServerVersionMessage(message, ref errorMsg);
				
				if(msgOut != null)
				{
					if(timeout_ != Timeout.Infinite)
					{
						m_stream.WriteTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
					}
					
					m_stream.Write(msgOut, 0, msgOut.Length);
				}
				else
				{
					// A null reply means errorMsg was set; the finally block still restores the
					// timeouts.
					throw new IxraVoEstablishException(errorMsg);
				}
				
				if(timeout_ != Timeout.Infinite)
				{
					m_stream.ReadTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
				}
				
				numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, 
					IxraVoBuffer.MaxReadSize);				
				message = GetMessageFromBuffer(numBytes);				
				
				errorMsg = null;
				msgOut = ProcessAuthListMessage(message, ref errorMsg);
				if(msgOut != null)
				{
					if(timeout_ != Timeout.Infinite)
					{
						m_stream.WriteTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
					}
					m_stream.Write(msgOut, 0, msgOut.Length);
				}
				else
				{
					throw new IxraVoEstablishException(errorMsg);
				}

				// ProcessExchangeMessage sets authStatus to SUCCESS or FAILURE on every call. The
				// loop therefore ends after SUCCESS_MSG or after the first message it processes.
				IxraVoAuthStatusEnum authStatus = IxraVoAuthStatusEnum.CONTINUE;
				while(authStatus == IxraVoAuthStatusEnum.CONTINUE)
				{
					if(timeout_ != Timeout.Infinite)
					{
						m_stream.ReadTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
					}
					numBytes = m_stream.Read(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, 
						IxraVoBuffer.MaxReadSize);				
					message = GetMessageFromBuffer(numBytes);
					
					// An exact string match with SUCCESS_MSG; any other success form goes through
					// the SUCCESS_TAG branch of ProcessExchangeMessage.
					if(message == IxraVoAuthConstants.SUCCESS_MSG)
					{
						authStatus = IxraVoAuthStatusEnum.SUCCESS;
					}
					else
					{
						errorMsg = null;
						// The reply, if any, is written before errorMsg is checked.
						msgOut = ProcessExchangeMessage(message, ref errorMsg, ref authStatus);
						if(msgOut != null)
						{
							if(timeout_ != Timeout.Infinite)
							{
								m_stream.WriteTimeout = IxraVoTimeOutException.CalcTimeout(m_id, endTime, TIMEOUT_MSG);
							}
							m_stream.Write(msgOut, 0, msgOut.Length);
						}
						
						if(errorMsg != null)
						{
							throw new IxraVoEstablishException(errorMsg);
						}
					}
				}
			}
			finally
			{
				m_stream.WriteTimeout = oldWriteTimeout;
				m_stream.ReadTimeout = oldReadTimeout;
			}
			
			return endPoint;
		}
		
		/// <summary>
		/// Returns at once; the chain runs connect, then version read, reply write, auth-list read,
		/// reply write, and then exchange reads and writes. A failing step stores its exception in
		/// opContext and notifies the caller.
		/// </summary>
		public IAsyncResult BeginConnect(AsyncCallback cb_, Object state_)
		{
			lock(this)
			{
				if(m_disposed)
				{
					throw new IxraVoInvalidOperationException(m_id, "Cannot connect. IxraVoAuthLayer is closed.");
				}
				else
				{
					m_disconnected = false;
				}
			}

			AuthAsyncOperation opContext = new AuthAsyncOperation(cb_, state_);
			opContext.m_status = IxraVoAuthStatusEnum.CONTINUE;
			
			m_connector.BeginConnect(connectConnectCallback, opContext);                        
			
			return opContext;
		}

		/// <summary>
		/// Stores the lower endpoint for EndConnect, then reads the server's version message; an
		/// exception from either call ends the operation through opContext.
		/// </summary>
		private void OnConnectConnectCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				opContext.m_endPoint = m_connector.EndConnect(ar);
				
				m_stream.BeginRead(m_initialReadBuffer.GetBytes(), 0, 
					IxraVoBuffer.MaxReadSize, connectReadCallback, opContext);
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.OperationDoneNotifyUser();
			}
		}

		/// <summary>
		/// Marks numBytes_ as filled and decodes as ASCII from ReadOffset over Size bytes. It then
		/// marks numBytes_ as processed, so the next read's bytes are decoded on their own.
		/// </summary>
		protected String GetMessageFromBuffer(Int32 numBytes_)
		{
			m_initialReadBuffer.BytesPutInBuffer(numBytes_);
		
			String message = Encoding.ASCII.GetString(m_initialReadBuffer.GetBytes(), 
				m_initialReadBuffer.ReadOffset, m_initialReadBuffer.Size); 
			
			m_initialReadBuffer.Processed(numBytes_);
			
			return message;
		}
		
		/// <summary>
		/// Handles the version message; a compatible version leads to the client version reply,
		/// whose completion reads the auth list.
		/// </summary>
		private void OnConnectReadCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				Int32 numBytes = m_stream.EndRead(ar);				
				String message = GetMessageFromBuffer(numBytes);
				
				String errorMsg = null; 
				byte[] msgOut = ProcessServerVersionMessage(message, ref errorMsg);
				if(msgOut != null)
				{
					m_stream.BeginWrite(msgOut, 0, msgOut.Length, connectWriteCallback, opContext);
				}
				else
				{
					opContext.Exception = new IxraVoEstablishException(errorMsg);
					opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
					opContext.OperationDoneNotifyUser();
				}
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
				opContext.OperationDoneNotifyUser();
			}
		}

		private void OnConnectWriteCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				m_stream.EndWrite(ar);
				m_stream.BeginRead(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, 
					IxraVoBuffer.MaxReadSize, authListReadCallback, opContext);
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
				opContext.OperationDoneNotifyUser();
			}
		}
		
		/// <summary>
		/// The first mechanism message is written with writeWriteCallback, the same completion that
		/// exchange replies use.
		/// </summary>
		private void OnAuthListReadCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				Int32 numBytes = m_stream.EndRead(ar);				
				String message = GetMessageFromBuffer(numBytes);
				
				String errorMsg = null; 
				byte[] msgOut = ProcessAuthListMessage(message, ref errorMsg);
				if(msgOut != null)
				{
					m_stream.BeginWrite(msgOut, 0, msgOut.Length, writeWriteCallback, opContext);
				}
				else
				{
					opContext.Exception = new IxraVoEstablishException(errorMsg);
					opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
					opContext.OperationDoneNotifyUser();
				}
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
				opContext.OperationDoneNotifyUser();
			}
		}

		/// <summary>
		/// The first call follows the auth-list reply with the status still CONTINUE from
		/// BeginConnect, so it starts the exchange read. SUCCESS is set when ProcessExchangeMessage
		/// built a success reply, and it completes the operation once that reply is written.
		/// </summary>
		private void OnWriteWriteCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				m_stream.EndWrite(ar);
				if(opContext.m_status == IxraVoAuthStatusEnum.SUCCESS)
				{
					opContext.OperationDoneNotifyUser();
				}
				else if(opContext.m_status == IxraVoAuthStatusEnum.CONTINUE)
				{
					m_stream.BeginRead(m_initialReadBuffer.GetBytes(), m_initialReadBuffer.WriteOffset, 
						IxraVoBuffer.MaxReadSize, writeReadCallback, opContext);
				}
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
				opContext.OperationDoneNotifyUser();
			}
		}
		
		/// <summary>
		/// Handles one exchange message, with the status passed by ref straight into
		/// opContext.m_status.
		/// </summary>
		private void OnWriteReadCompleted(IAsyncResult ar)
		{
			AuthAsyncOperation opContext = (AuthAsyncOperation)ar.AsyncState;
			
			try
			{
				Int32 numBytes = m_stream.EndRead(ar);				
				String message = GetMessageFromBuffer(numBytes);
				
				if(message == IxraVoAuthConstants.SUCCESS_MSG)
				{
					opContext.m_status = IxraVoAuthStatusEnum.SUCCESS;
					opContext.OperationDoneNotifyUser();
					return;
				}
				
				String errorMsg = null; 
				byte[] msgOut = ProcessExchangeMessage(message, ref errorMsg, ref opContext.m_status);
				if(msgOut != null)
				{
					m_stream.BeginWrite(msgOut, 0, msgOut.Length, writeWriteCallback, opContext);
				}
				
				if(errorMsg != null)
				{
					opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
					opContext.Exception = new IxraVoEstablishException(errorMsg);
					opContext.OperationDoneNotifyUser();
				}
				else if(msgOut == null && opContext.m_status == IxraVoAuthStatusEnum.SUCCESS)
				{
					// The peer's success in another form than SUCCESS_MSG, e.g. without its terminator.
					opContext.OperationDoneNotifyUser();
				}
			}
			catch(Exception e)
			{
				opContext.Exception = e;
				opContext.m_status = IxraVoAuthStatusEnum.FAILURE;			
				opContext.OperationDoneNotifyUser();
			}
		}

		#region Authentication Protocol
	
		/// <summary>
		/// Builds MATE_TAG, SELECT_TAG and VERSION, separated by single spaces and ended by
		/// TERMINATOR.
		/// </summary>
		protected virtual String CreateClientVersionMessage()
		{
			StringBuilder builder = new StringBuilder();
			
			builder.Append(IxraVoAuthConstants.MATE_TAG);
			builder.Append(" ");		
			builder.Append(IxraVoAuthConstants.SELECT_TAG);
			builder.Append(" ");		
			builder.Append(IxraVoAuthConstants.VERSION); 
			builder.Append(IxraVoAuthConstants.TERMINATOR);
			
			return builder.ToString();
			
		}
		
		/// <summary>
		/// The first message is MATE_TAG AUTH_TAG, then the mechanism name and the token; a
		/// continuation is MATE_TAG CONTINUE_TAG and the token. Both end with TERMINATOR.
		/// </summary>
		protected virtual String CreateAuthMessage(IxraVoAuthToken authToken_, bool isContinueMsg_)
		{
			StringBuilder builder = new StringBuilder();
			
			builder.Append(IxraVoAuthConstants.MATE_TAG);
			builder.Append(" ");

			if(isContinueMsg_)
			{
				builder.Append(IxraVoAuthConstants.CONTINUE_TAG);
			}
			else
			{
				builder.Append(IxraVoAuthConstants.AUTH_TAG);
				builder.Append(" ");
				builder.Append(m_selectedAuthMech.Name); 
			}
			builder.Append(" ");
			
			String encodedToken = m_selectedAuthMech.EncodeToken(authToken_);
			builder.Append(encodedToken); 
			builder.Append(IxraVoAuthConstants.TERMINATOR);
			
			return builder.ToString();
			
		}

		protected virtual String CreateSuccessMsg()
		{
			StringBuilder builder = new StringBuilder();
			
			builder.Append(IxraVoAuthConstants.MATE_TAG);
			builder.Append(" ");
			builder.Append(IxraVoAuthConstants.SUCCESS_TAG);
			builder.Append(IxraVoAuthConstants.TERMINATOR);
			
			return builder.ToString();
			
		}
		
		/// <summary>
		/// Starts the status at FAILURE. A CONTINUE_TAG token goes to the session: if the session
		/// accepts it and returns no token, a success reply is built with SUCCESS. A returned token
		/// gives a continuation reply, and a refusal returns null with the session's error.
		/// SUCCESS_TAG sets SUCCESS with no reply. FAILURE_TAG and unknown keywords set errorMsg_.
		/// Messages with too few tokens throw IndexOutOfRangeException, which the callers' handlers
		/// carry out.
		/// </summary>
		protected virtual byte[]  ProcessExchangeMessage(String msg_, ref String errorMsg_, ref IxraVoAuthStatusEnum status_)
		{
			byte[] msgOut = null;
			status_ = IxraVoAuthStatusEnum.FAILURE;
				
			String[] tokens = msg_.Split(IxraVoAuthConstants.SEPARATOR);
			if(tokens[0] != IxraVoAuthConstants.MATE_TAG)
			{
				errorMsg_ = IxraVoAuthConstants.EXPECT_MATE_ERR + "token received: " + tokens[0];
			}
			else
			{
				String keyword = tokens[1];
				
				if(keyword == IxraVoAuthConstants.CONTINUE_TAG)
				{
					IxraVoAuthToken authToken = m_selectedAuthMech.DecodeToken(tokens[2]);
					
					IxraVoAuthToken outputToken;
					if(m_authSession.InitiateSession(authToken, out outputToken, out errorMsg_))
					{
						String encodedString;

						// succeeded
						if(outputToken == null)
						{
							encodedString = CreateSuccessMsg();
							status_ = IxraVoAuthStatusEnum.SUCCESS;
						}
						else // continuing with challenge or response
						{
							encodedString = CreateAuthMessage(outputToken, true);
						}
						
						msgOut 
							= Encoding.ASCII.GetBytes(encodedString);					
					}
				}
				else if(keyword == IxraVoAuthConstants.FAILURE_TAG)
				{
					errorMsg_ = "Authentication failed " + tokens[2];
				}
				else if(keyword == IxraVoAuthConstants.SUCCESS_TAG)
				{
					status_ = IxraVoAuthStatusEnum.SUCCESS;
				}
				else
				{
					errorMsg_ = "Unknown message type: " + keyword;
				}
			}
			
			return msgOut;
		}
		
		/// <summary>
		/// Needs MATE_TAG, then ACCEPT_TAG, then versions from index 2; the first one equal to
		/// VERSION returns the client version message. If none matches, the error lists every
		/// offered version, e.g. "No compatible version found in version list: a b" for offers a
		/// and b.
		/// </summary>
		protected virtual byte[]  ProcessServerVersionMessage(String msg_, ref String errorMsg_)
		{
			byte[] msgOut = null;

			String[] tokens = msg_.Split(IxraVoAuthConstants.SEPARATOR);
			if(tokens[0] != IxraVoAuthConstants.MATE_TAG)
			{
				errorMsg_ = IxraVoAuthConstants.EXPECT_MATE_ERR + "token received: " + tokens[0];
			}
			else if(tokens[1] != IxraVoAuthConstants.ACCEPT_TAG)
			{
				errorMsg_ = "Expecting " + IxraVoAuthConstants.ACCEPT_TAG + " token received: " + tokens[1];
			}
			else
			{
				for(Int32 i=2; i<tokens.Length; i++)
				{
					if(IxraVoAuthConstants.VERSION == tokens[i])
					{
						String encodedString = CreateClientVersionMessage(); 
						msgOut = Encoding.ASCII.GetBytes(encodedString);

						return msgOut;
					}
				}
				errorMsg_ = "No compatible version found in version list:";
				for(Int32 i=2; i<tokens.Length; i++)
				{
					errorMsg_ = errorMsg_ + " " + tokens[i];
				}
			}
			
			return msgOut;
		}

		/// <summary>
		/// A FAILURE_TAG message returns tokens[2] as the error; otherwise ID_TAG is required, with
		/// the peer name at index 2.
		/// </summary>
		protected virtual byte[]  ProcessAuthListMessage(String msg_, ref String errorMsg_)
		{
			byte[] msgOut = null;
			
			String[] tokens = msg_.Split(IxraVoAuthConstants.SEPARATOR);
			if(tokens[0] != IxraVoAuthConstants.MATE_TAG)
			{
				errorMsg_ = IxraVoAuthConstants.EXPECT_MATE_ERR + "token received: " + tokens[0];
			}
			else if(tokens[1] == IxraVoAuthConstants.FAILURE_TAG)
			{
				errorMsg_ = tokens[2];
			}
			else if(tokens[1] != IxraVoAuthConstants.ID_TAG)
			{
				errorMsg_ = "Expecting " + IxraVoAuthConstants.ID_TAG + " token received: " + tokens[1];
			}
			else if(tokens.Length < 3)
			{
				errorMsg_ = "Missing peer name in ID message";
			}
			else
			{
				String peerName = tokens[2];
				// Names are read from index 4, so index 3 is not used. The loop does not stop at a
				// match, so the last matching name sets the mechanism, session and reply. Any
				// later unmatched name still overwrites errorMsg_.
				for(Int32 i=4; i<tokens.Length; i++)
				{
					String authMechName = tokens[i];
					if(m_authList.Contains(authMechName))
					{
						m_selectedAuthMech = (IIxraVoAuthMechanism)m_authList[authMechName];
						m_authSession = m_selectedAuthMech.CreateAuthSession();
						
						if(m_authSession == null)
						{
							errorMsg_ = "Coult not create auth session for mechnism " + m_selectedAuthMech.Name;
						}
						else
						{
							m_authSession.PeerName = peerName;
							// "user@host" gives PeerUserID "user" and PeerHost "host"; a name with
							// no '@' throws IndexOutOfRangeException at idTokens[1].
							String[] idTokens = peerName.Split('@');
							m_authSession.PeerUserID = idTokens[0];
							m_authSession.PeerHost = idTokens[1];
							
							IxraVoAuthToken outputToken = null;
							if(m_authSession.InitiateSession(null, out outputToken, out errorMsg_))
							{
								String encodedMsg = CreateAuthMessage(outputToken, false);
								msgOut = Encoding.ASCII.GetBytes(encodedMsg);
							}
						}
					}
					else
					{
						errorMsg_ = "No applicable auth mechanism found in {";
						for(Int32 j = 4; j<tokens.Length; j++)
						{
							errorMsg_ = errorMsg_ + " " + tokens[j];
						}
					}
				}
			}
			
			return msgOut;
		}

		#endregion
		
		/// <summary>
		/// ar must be the object BeginConnect returned; the endpoint is the one stored when the
		/// lower connect completed.
		/// </summary>
		public IIxraVoEndPoint EndConnect(IAsyncResult ar)
		{	
			lock(this)
			{
				if(m_disposed)
				{
					throw new IxraVoInvalidOperationException(m_id, "Cannot do EndConnect. IxraVoAuthLayer is closed.");
				}
			}

			AuthAsyncOperation opContext = (AuthAsyncOperation)ar;
			
			opContext.EndOperation();
						
			return opContext.m_endPoint;
		}

		/// <summary>
		/// Runs only once under the lock and sets m_disconnected as well, so a later Disconnect
		/// does nothing until a connect resets it.
		/// </summary>
		public void Close()
		{
			lock(this)
			{
				if(!m_disposed)
				{
					m_disposed = true;
					m_disconnected = true;
					m_connector.Close();
				}
			}
		}
		
		public void Disconnect()
		{
			lock(this)
			{
				if(!m_disconnected)
				{
					m_disconnected = true;
					m_connector.Disconnect();
				}
			}
		}
		
		#endregion
		
		#region AuthenticatorImpl Implementation
		
		/// <summary>
		/// Mechanisms are matched against the names in the peer's ID message.
		/// </summary>
		public void AddAuthMechanism(IIxraVoAuthMechanism authMech_)
		{
			m_authList[authMech_.Name] = authMech_;
		}

		/// <summary>
		/// Removes whichever mechanism is stored under that name, even if it is a different
		/// instance.
		/// </summary>
		public void RemoveAuthMechanism(IIxraVoAuthMechanism authMech_)
		{
			m_authList.Remove(authMech_.Name);
		}

		/// <summary>
		/// Taken from the current session, so it reflects the last mechanism chosen by
		/// ProcessAuthListMessage.
		/// </summary>
		public IxraVoAuthContext AuthContext
		{
			get
			{
				IxraVoAuthContext retContext;
				if(m_authSession != null)
				{
					retContext = m_authSession.AuthContext;
				}
				else
				{
					retContext = null;
				}
				
				return retContext;
			}
		}
		
		#endregion
		
	}
}
