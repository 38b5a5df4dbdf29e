using System;
using System.Net.Sockets;

using PrireFen.Tools;

namespace PrireFen.IxraVo
{
	// Preferrably used in a 'using' block. When disposed, the specific temp setting is 
	// gone and socket blocking is restored to the original value. "Double" setting is fine.
	// Can be nested with different socket options of course.
	public class IxraVoTemporaryTimeOutChange : IDisposable
	{
		private Socket m_socket;
		private SocketOptionName m_opt;
		private int m_origTimeout;
		private bool m_origBlocking;
		private bool m_changedTimeout;
		
		public IxraVoTemporaryTimeOutChange(IxraVoSocket s_, SocketOptionName option_, int value_) : this(s_.Socket, option_, value_)
		{
		}

		public IxraVoTemporaryTimeOutChange(Socket s_, SocketOptionName option_, int value_){
			m_socket = s_;
			// Remember the caller's blocking mode before forcing blocking on, so Dispose can put
			// it back.
			m_origBlocking = s_.Blocking;
			if( ! m_origBlocking )
			{
				// Wait indefinitely for completion. There might be a timeout later. 
				s_.Blocking = true;
			}
			
			bool isConnected = false;
			try {
				isConnected = m_socket.Connected;
			} catch {
				isConnected = false;
			}
			// A socket whose Connected check throws is treated the same as a disconnected one.
			if( ! isConnected) {
				// Shouldn't happen. Dispose will not run, so the blocking mode is put back here.
				s_.Blocking = m_origBlocking;
				throw new IxraVoInternalError("Socket invalid or disconnected");
			}
			m_opt = option_;
			m_origTimeout = (int) m_socket.GetSocketOption(SocketOptionLevel.Socket, option_);
			// Only write the option when it differs, so Dispose restores just what was changed.
			if( m_origTimeout != value_ ) {
				m_socket.SetSocketOption(SocketOptionLevel.Socket, m_opt, value_);
				m_changedTimeout = true;
			}
		}
		
		public void Dispose()
		{
			if( m_changedTimeout)
			{
				m_socket.SetSocketOption(SocketOptionLevel.Socket, m_opt, m_origTimeout);
			}
			// Blocking is restored even when the timeout was left alone, since the constructor may
			// have switched it on.
			m_socket.Blocking = m_origBlocking;
		}
	}
	
}
