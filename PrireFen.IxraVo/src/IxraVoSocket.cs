using System;
using System.Net;
using System.Net.Sockets;

namespace PrireFen.IxraVo {
	/// <summary>
	/// Wraps a TCP socket as an IIxraVoIOPipe. The guarded members (BeginRead, BeginWrite,
	/// SyncRead, SyncWrite, BeginConnect, SyncConnect) throw ObjectDisposedException once closed
	/// and rethrow SocketException as IxraVoBrokenPipeException. The pass-through members further
	/// down go straight to the socket with neither step.
	/// </summary>
	public class IxraVoSocket : IIxraVoIOPipe, IDisposable {
		protected IxraVoID m_id = new IxraVoID("IxraVo_conn_id");
		protected bool m_closed = false;
		protected Socket m_socket;
		protected AsyncCallback m_doneRead;
		protected AsyncCallback m_doneWrite;

		public IxraVoSocket(IxraVoID id_)
			: this() {
			m_id = id_;
		}

		/// <summary>
		/// Creates an IPv4 TCP stream socket that starts non-blocking. The Blocking property can
		/// change this later.
		/// </summary>
		public IxraVoSocket() {
			m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			m_socket.Blocking = false;
			Init();
		}

		/// <summary>
		/// Both completion delegates are built once here and reused by every BeginReceive and
		/// BeginSend, so every constructor must end up calling Init.
		/// </summary>
		protected void Init() {
			m_doneRead = new AsyncCallback(DoneRead);
			m_doneWrite = new AsyncCallback(DoneWrite);
		}

		/// <summary>
		/// Wraps an existing socket, such as one returned by Accept, and leaves its blocking mode
		/// as it is. ID keeps the field's default value.
		/// </summary>
		public IxraVoSocket(Socket socket_) {
			Socket = socket_;
			Init();
		}

		/// <summary>
		/// Gets a new socket from the default constructor and copies only the closed flag from
		/// src_. ID stays at the default.
		/// </summary>
		public IxraVoSocket(IxraVoSocket src_) 
			: this() {
			m_closed = src_.m_closed;
			Init();
		}

		public IxraVoID ID {
			get {
				return m_id;
			}
			set {
				m_id = value;
			}
		}

		public Socket Socket {
			get {
				return m_socket;
			}
			set {
				m_socket = value;
			}
		}

		/// <summary>
		/// Read under lock(this), the same lock Close takes, so the flag set by a concurrent Close
		/// is seen.
		/// </summary>
		public Boolean IsClosed {
			get {
				lock (this) {
					return m_closed;
				}
			}
		}

		public void Dispose() {
			Close();
		}

		/// <summary>
		/// The returned IAsyncResult is a IxraVoIntAsyncOperation, not the socket's own result.
		/// The operation rides along as state and is completed in DoneRead, which is also where
		/// callback_ ends up being invoked.
		/// </summary>
		public IAsyncResult BeginRead(Byte[] buffer_, int offset_, int size_, AsyncCallback callback_, object state_) {
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			IxraVoIntAsyncOperation asyncOperation = new IxraVoIntAsyncOperation(callback_, state_);
			try {
				m_socket.BeginReceive(buffer_, offset_, size_, SocketFlags.None, m_doneRead, asyncOperation);
			} catch (SocketException ex) {
				throw new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			}
			return asyncOperation;
		}

		/// <summary>
		/// Completion callback for BeginRead. If the socket closed in the meantime, the operation
		/// fails with a broken pipe, so the reader is released. Failures are stored on the
		/// operation instead of being thrown on the I/O thread.
		/// </summary>
		protected void DoneRead(IAsyncResult res_) {
			IxraVoIntAsyncOperation asyncOperation = (IxraVoIntAsyncOperation)res_.AsyncState;

			if (IsClosed) {
				asyncOperation.Exception = new IxraVoBrokenPipeException(m_id, "IxraVoSocket closed during the read");
				asyncOperation.OperationDoneNotifyUser();
				return;
			}

			try {
				// Byte count received. Zero means the peer closed its side of the connection.
				asyncOperation.Result = m_socket.EndReceive(res_);

			} catch (SocketException ex) {
				asyncOperation.Exception = new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			} catch (Exception e) {
				asyncOperation.Exception = e;
			}

			// The log calls have their own try, so a log that cannot be opened or written does not
			// fail the read.
			try {
				OpenLogAppend(@"c:\temp\socket.log", "IxraVowork Log Begin");

				PrireFen.Tools.Log.LogEntryManager.Add(new PrireFen.Tools.Log.InfoLogEntry("__SYSTEMLOG__", "IxraVoSocket.DoneRead", "" + res_.ToString(), ""));

				PrireFen.Tools.Log.LogFileHelper.FlushAll();
			} catch (Exception) {
			}

			// Reached on success and on failure alike, so a pending caller is released either way.
			asyncOperation.OperationDoneNotifyUser();
		}
		
		/// <summary>
		/// Opens a text log in append mode under the "__SYSTEMLOG__" name with ASCII encoding. The
		/// header is Description followed by " - System log " and today's date in the "dd MMM yyyy"
		/// pattern.
		/// </summary>
		public static void OpenLogAppend(string fileName_,string description_)
		{
		    string fileCreationDescription= String.Format("{0} - System log {1}", description_, DateTime.Now.ToString("dd MMM yyyy"));
		    
			PrireFen.Tools.Log.LogFileHelper.OpenAppend(PrireFen.Tools.Log.LogFileHelper.LogFileType.PlainTextFile,fileName_,"__SYSTEMLOG__",fileCreationDescription,System.Text.Encoding.ASCII,false,false);
		}	


		/// <summary>
		/// Accepts only the object returned by BeginRead; any other IAsyncResult makes the cast
		/// throw.
		/// </summary>
		public int EndRead(IAsyncResult res_) {
			IxraVoIntAsyncOperation asyncOperation = (IxraVoIntAsyncOperation)res_;
			asyncOperation.EndOperation();
			return asyncOperation.Result;
		}

		/// <summary>
		/// Same pattern as BeginRead. Completion goes through DoneWrite, and EndWrite must be given
		/// the returned operation.
		/// </summary>
		public IAsyncResult BeginWrite(Byte[] buffer_, int offset_, int size_, AsyncCallback callback_, object state_) {
			IxraVoAsyncOperation asyncOperation = new IxraVoAsyncOperation(callback_, state_);
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			try {
				m_socket.BeginSend(buffer_, offset_, size_, SocketFlags.None, m_doneWrite, asyncOperation);
			} catch (SocketException ex) {
				throw new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			}
			return asyncOperation;
		}

		/// <summary>
		/// Completion callback for BeginWrite. It has the same exception capture as DoneRead. If
		/// the socket closed in the meantime, the operation fails with a broken pipe, so the
		/// writer is released.
		/// </summary>
		protected void DoneWrite(IAsyncResult res_) {
			IxraVoAsyncOperation asyncOperation = (IxraVoAsyncOperation)res_.AsyncState;

			if (IsClosed) {
				asyncOperation.Exception = new IxraVoBrokenPipeException(m_id, "IxraVoSocket closed during the write");
				asyncOperation.OperationDoneNotifyUser();
				return;
			}

			try {
				m_socket.EndSend(res_);
			} catch (SocketException ex) {
				asyncOperation.Exception = new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			} catch (Exception e) {
				asyncOperation.Exception = e;
			}

			asyncOperation.OperationDoneNotifyUser();
		}

		public void EndWrite(IAsyncResult res_) {
			IxraVoAsyncOperation asyncOperation = (IxraVoAsyncOperation)res_;
			asyncOperation.EndOperation();
		}


		/// <summary>
		/// A timeout of -1 keeps the socket's current SendTimeout. Any other value is applied
		/// through IxraVoTemporaryTimeOutChange for the span of the using block only.
		/// </summary>
		public void SyncWrite(Byte[] buffer_, int offset_, int size_, int timeoutMilliseconds_) {
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			if (timeoutMilliseconds_ == -1) {
				DoWrite(buffer_, offset_, size_);
			} else {
				using (IxraVoTemporaryTimeOutChange timeout = new IxraVoTemporaryTimeOutChange(m_socket, SocketOptionName.SendTimeout, timeoutMilliseconds_)) {
					DoWrite(buffer_, offset_, size_);
				}
			}
		}

		protected void DoWrite(Byte[] buffer_, int offset_, int size_) {
			try {
				m_socket.Send(buffer_, offset_, size_, SocketFlags.None);
			} catch (SocketException ex) {
				throw new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			} catch (Exception ex) {
				throw ex;
			}
		}
		
		/// <summary>
		/// Same timeout rule as SyncWrite, applied to ReceiveTimeout. Returns the bytes read, which
		/// is 0 when the peer has closed.
		/// </summary>
		public int SyncRead(Byte[] buffer_, int offset_, int size_, int timeoutMilliseconds_) {
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			int ret;
			if (timeoutMilliseconds_ == -1) {
				// The socket starts non-blocking, so the read is made blocking for its span with the
				// socket's own ReceiveTimeout left as it is.
				using (IxraVoTemporaryTimeOutChange timeout = new IxraVoTemporaryTimeOutChange(m_socket, SocketOptionName.ReceiveTimeout, (int) m_socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout))) {
					ret = DoRead(buffer_, offset_, size_);
				}
			} else {
				using (IxraVoTemporaryTimeOutChange timeout = new IxraVoTemporaryTimeOutChange(m_socket, SocketOptionName.ReceiveTimeout, timeoutMilliseconds_)) {
					ret = DoRead(buffer_, offset_, size_);
				}
			}
			return ret;
		}

		protected int DoRead(Byte[] buffer_, int offset_, int size_) {
			int ret = 0;
			try {
				ret = m_socket.Receive(buffer_, offset_, size_, SocketFlags.None);
			} catch (SocketException ex) {
				throw new IxraVoBrokenPipeException(m_id, ex.Message, ex);
			} catch (Exception ex) {
				throw ex;
			}
			return ret;
		}

		public IAsyncResult BeginConnect(IxraVoTCPEndPoint remoteEP_, AsyncCallback callback_, object state_) {
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			return m_socket.BeginConnect(remoteEP_.IPEndPoint, callback_, state_);
		}

		public void EndConnect(IAsyncResult asyncResult_) {
			m_socket.EndConnect(asyncResult_);
		}

		/// <summary>
		/// If the connect does not finish within the timeout, the whole socket is closed. Later
		/// calls on this object then throw ObjectDisposedException, so a retry needs a new
		/// IxraVoSocket. A timeout of -1 waits without limit.
		/// </summary>
		public void SyncConnect(IxraVoTCPEndPoint remoteEP_, int timeoutMilliseconds_) {
			if (IsClosed) {
				throw new ObjectDisposedException("IxraVoSocket " + m_id);
			}
			IAsyncResult asyncResult = BeginConnect(remoteEP_, null, null);
			if (!asyncResult.AsyncWaitHandle.WaitOne(timeoutMilliseconds_, false))
				{
				Dispose();
				throw new IxraVoSyncTimeoutException();
			}
			// A failed connect surfaces here as the raw SocketException, without the
			// IxraVoBrokenPipeException wrapping.
			EndConnect(asyncResult);
		}

		/// <summary>
		/// Safe to call more than once. The flag is set under the lock before the socket is torn
		/// down, so later calls see it and throw, and the Done callbacks fail with a broken pipe.
		/// Shutdown errors, for example on a socket that never connected, are ignored so that
		/// Close still runs.
		/// </summary>
		public void Close() {
			lock (this) {
				if (!m_closed) {
					m_closed = true;
					try {
						m_socket.Shutdown(SocketShutdown.Both);
					} catch (Exception) {
						;
					}
					m_socket.Close();
				}
			}
		}

		/// <summary>
		/// Write and Read do no closed check and no exception wrapping, so socket exceptions reach
		/// the caller unchanged.
		/// </summary>
		public void Write(Byte[] buffer_, int offset_, int size_) {
			m_socket.Send(buffer_, offset_, size_, SocketFlags.None);
		}

		public int Read(Byte[] buffer_, int offset_, int size_) {
			return m_socket.Receive(buffer_, offset_, size_, SocketFlags.None);
		}

		/// <summary>
		/// The accepted connection gets its own wrapper carrying the default ID.
		/// </summary>
		public IxraVoSocket Accept() {
			return new IxraVoSocket(m_socket.Accept());
		}

		public IAsyncResult BeginAccept(AsyncCallback callback_, object state_) {
			return m_socket.BeginAccept(callback_, state_);
		}

		public IxraVoSocket EndAccept(IAsyncResult asyncResult_) {
			return new IxraVoSocket(m_socket.EndAccept(asyncResult_));
		}

		public void Bind(IxraVoTCPEndPoint localEP_) {
			m_socket.Bind(localEP_.IPEndPoint);
		}

		public void Listen(int backlog_) {
			m_socket.Listen(backlog_);
		}

		public Boolean Poll(int microSeconds_, SelectMode mode_) {
			return m_socket.Poll(microSeconds_, mode_);
		}

		public AddressFamily AddressFamily {
			get {
				return m_socket.AddressFamily;
			}
		}

		public int Available {
			get {
				return m_socket.Available;
			}
		}

		public bool Blocking {
			get {
				return m_socket.Blocking;
			}
			set {
				m_socket.Blocking = value;
			}
		}

		public bool Connected {
			get {
				return m_socket.Connected;
			}
		}

		public IntPtr Handle {
			get {
				return m_socket.Handle;
			}
		}

		public EndPoint LocalEndPoint {
			get {
				return m_socket.LocalEndPoint;
			}
		}

		public ProtocolType ProtocolType {
			get {
				return m_socket.ProtocolType;
			}
		}

		public EndPoint RemoteEndPoint {
			get {
				return m_socket.RemoteEndPoint;
			}
		}

		public SocketType SocketType {
			get {
				return m_socket.SocketType;
			}
		}

		public IAsyncResult BeginConnect(EndPoint remoteEP_, AsyncCallback callback_, object state_) {
			return m_socket.BeginConnect(remoteEP_, callback_, state_);
		}

		public IAsyncResult BeginReceive(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, AsyncCallback callback_, object state_) {
			return m_socket.BeginReceive(buffer_, offset_, size_, socketFlags_, callback_, state_);
		}

		public IAsyncResult BeginReceiveFrom(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, ref EndPoint remoteEP_, AsyncCallback callback_, object state_) {
			return m_socket.BeginReceiveFrom(buffer_, offset_, size_, socketFlags_, ref remoteEP_, callback_, state_);
		}

		public IAsyncResult BeginSend(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, AsyncCallback callback_, object state_) {
			return m_socket.BeginSend(buffer_, offset_, size_, socketFlags_, callback_, state_);
		}

		public IAsyncResult BeginSendTo(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, EndPoint remoteEP_, AsyncCallback callback_, object state_) {
			return m_socket.BeginSendTo(buffer_, offset_, size_, socketFlags_, remoteEP_, callback_, state_);
		}

		public void Bind(EndPoint localEP_) {
			m_socket.Bind(localEP_);
		}

		public void Connect(EndPoint remoteEP_) {
			m_socket.Connect(remoteEP_);
		}

		public int EndReceive(IAsyncResult asyncResult_) {
			return m_socket.EndReceive(asyncResult_);
		}

		public int EndReceiveFrom(IAsyncResult asyncResult_, ref EndPoint endPoint_) {
			return m_socket.EndReceiveFrom(asyncResult_, ref endPoint_);
		}

		public int EndSend(IAsyncResult asyncResult_) {
			return m_socket.EndSend(asyncResult_);
		}

		public int EndSendTo(IAsyncResult asyncResult_) {
			return m_socket.EndSendTo(asyncResult_);
		}

		public object GetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_) {
			return m_socket.GetSocketOption(optionLevel_, optionName_);
		}

		public byte[] GetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_, int optionLength_) {
			return m_socket.GetSocketOption(optionLevel_, optionName_, optionLength_);
		}

		public void GetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_, byte[] optionValue_) {
			m_socket.GetSocketOption(optionLevel_, optionName_, optionValue_);
		}

		public int IOControl(int ioControlCode_, byte[] optionInValue_, byte[] optionOutValue_) {
			return m_socket.IOControl(ioControlCode_, optionInValue_, optionOutValue_);
		}

		public int Receive(byte[] buffer_) {
			return m_socket.Receive(buffer_);
		}

		public int Receive(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_) {
			return m_socket.Receive(buffer_, offset_, size_, socketFlags_);
		}

		public int Receive(byte[] buffer_, int size_, SocketFlags socketFlags_) {
			return m_socket.Receive(buffer_, size_, socketFlags_);
		}

		public int Receive(byte[] buffer_, SocketFlags socketFlags_) {
			return m_socket.Receive(buffer_, socketFlags_);
		}

		public int ReceiveFrom(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, ref EndPoint remoteEP_) {
			return m_socket.ReceiveFrom(buffer_, offset_, size_, socketFlags_, ref remoteEP_);
		}

		public int ReceiveFrom(byte[] buffer_, ref EndPoint remoteEP_) {
			return m_socket.ReceiveFrom(buffer_, ref remoteEP_);
		}

		public int ReceiveFrom(byte[] buffer_, int size_, SocketFlags socketFlags_, ref EndPoint remoteEP_) {
			return m_socket.ReceiveFrom(buffer_, size_, socketFlags_, ref remoteEP_);
		}

		public int ReceiveFrom(byte[] buffer_, SocketFlags socketFlags_, ref EndPoint remoteEP_) {
			return m_socket.ReceiveFrom(buffer_, socketFlags_, ref remoteEP_);
		}

		public int Send(byte[] buffer_) {
			return m_socket.Send(buffer_);
		}

		public int Send(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_) {
			return m_socket.Send(buffer_, offset_, size_, socketFlags_);
		}

		public int Send(byte[] buffer_, int size_, SocketFlags socketFlags_) {
			return m_socket.Send(buffer_, size_, socketFlags_);
		}

		public int Send(byte[] buffer_, SocketFlags socketFlags_) {
			return m_socket.Send(buffer_, socketFlags_);
		}

		public int SendTo(byte[] buffer_, int offset_, int size_, SocketFlags socketFlags_, EndPoint remoteEP_) {
			return m_socket.SendTo(buffer_, offset_, size_, socketFlags_, remoteEP_);
		}

		public int SendTo(byte[] buffer_, EndPoint remoteEP_) {
			return m_socket.SendTo(buffer_, remoteEP_);
		}

		public int SendTo(byte[] buffer_, int size_, SocketFlags socketFlags_, EndPoint remoteEP_) {
			return m_socket.SendTo(buffer_, size_, socketFlags_, remoteEP_);
		}

		public int SendTo(byte[] buffer_, SocketFlags socketFlags_, EndPoint remoteEP_) {
			return m_socket.SendTo(buffer_, socketFlags_, remoteEP_);
		}

		public void SetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_, byte[] optionValue_) {
			m_socket.SetSocketOption(optionLevel_, optionName_, optionValue_);
		}

		public void SetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_, object optionValue_) {
			m_socket.SetSocketOption(optionLevel_, optionName_, optionValue_);
		}

		public void SetSocketOption(SocketOptionLevel optionLevel_, SocketOptionName optionName_, int optionValue_) {
			m_socket.SetSocketOption(optionLevel_, optionName_, optionValue_);
		}

		public void Shutdown(SocketShutdown how_) {
			m_socket.Shutdown(how_);
		}

	}

}
