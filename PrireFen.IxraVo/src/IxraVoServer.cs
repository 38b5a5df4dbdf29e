using System;
using System.Collections;
using System.Threading;

namespace PrireFen.IxraVo
{
	public partial class IxraVoServer : IIxraVoServer
	{
		protected IIxraVoLoop m_loop;

		protected IxraVoID m_id;
		protected IIxraVoAcceptor m_acceptor;
		protected IIxraVoUserContextFactory m_userContextFactory;
		protected IIxraVoServerPolicyFactory m_serverPolicyFactory;
		protected Hashtable m_connections;
		protected long m_counter;

		protected IxraVoVoidObjectDelegate m_syncedNewConnectionNotify;
		protected IxraVoVoidObjectDelegate m_syncedRemoveConnectionNotify;
		protected IxraVoConnectionLayerStateDelegate m_onStateChange;

		// Network events.
		public event IxraVoNewConnectionDelegate OnNewConnection;
		public event IxraVoRemoveConnectionDelegate OnRemoveConnection;
		public event IxraVoServerErrorDelegate OnError;
	
		// Constructor
		public IxraVoServer(IIxraVoLoop loop_, IxraVoID id_, IIxraVoAcceptor acceptor_, IIxraVoUserContextFactory userContextFactory_, IIxraVoServerPolicyFactory serverPolicyFactory_)
		{
			m_loop = loop_;
			
			m_id = id_;
			m_acceptor = acceptor_;
			m_userContextFactory = userContextFactory_;
			m_serverPolicyFactory = serverPolicyFactory_;
			
			m_counter = 0;
			m_connections = new Hashtable();
			
			// React to callbacks from the accept implementation.
			m_acceptor.OnAccept += new IxraVoAcceptDelegate(Accept);
			m_acceptor.OnAcceptError += new IxraVoAcceptErrorDelegate(AcceptError);
			
			m_syncedNewConnectionNotify = new IxraVoVoidObjectDelegate(SyncedNewConnectionNotify);
			m_syncedRemoveConnectionNotify = new IxraVoVoidObjectDelegate(SyncedRemoveConnectionNotify);
			m_onStateChange = new IxraVoConnectionLayerStateDelegate(OnStateChange);
		}
	
		// Start exchanging (accepting connections).
		public void Start()
		{
			m_acceptor.Start();
		}

		// Stop exchanging. 
		public void Stop()
		{
			m_acceptor.Stop();
		}

		// Invoked when a connection is accepted. Never manipulate a user interface
		// directly from here. Instead invoke a callback to your main loop when 
		// appropriate. The default policies, on the other hand, know that this is 
		// invoked from inside an event loop so a typical BackToFront server can
		// be written without explicitely handling the event loop.
		public void Accept(Object sender_, IxraVoAcceptEventArgs args_)
		{
			// Atomic increment, so accepts racing on several threads still get distinct numbers,
			// starting at 1.
			long connectionNumber = Interlocked.Increment(ref m_counter);

			// The connection ID is the server ID plus the counter, so each accepted connection
			// gets a unique key in the table.
			IxraVoID id = new IxraVoID(String.Format("{0} #{1}", m_id, connectionNumber));
			
			// A fresh user context is created for every connection, and it is never shared between
			// connections.
			IIxraVoLayer top = m_serverPolicyFactory.Create(args_.Config, id, m_userContextFactory.Create());
			IIxraVoConnectionStatus status = (IIxraVoConnectionStatus) top.FindFirstImplementation(typeof(IIxraVoConnectionStatus));
			if( status != null) {
				// Both a state change and a broken pipe lead to the same removal path. A chain the
				// factory reuses is subscribed already, and is subscribed once only.
				status.OnState -= m_onStateChange;
				status.OnState += m_onStateChange;
			}
			IIxraVoTransportErrorStatus errorStatus = (IIxraVoTransportErrorStatus) top.FindFirstImplementation(typeof(IIxraVoTransportErrorStatus));
			if( errorStatus != null) {
				errorStatus.OnPipeBroken -= m_onStateChange;
				errorStatus.OnPipeBroken += m_onStateChange;
			}

			// Registration happens before listeners are told, so a handler can already find the
			// connection in the table. Removals run on the connections' own threads, so the table
			// is written under its lock.
			lock (m_connections) {
				m_connections[id] = top;
			}
			
			NewConnectionNotify(top, id);
		}
		
		// Invoked when an accept error.
		public void AcceptError(Object sender_, IxraVoAcceptErrorEventArgs args_)
		{
			ErrorNotify(new IxraVoServerErrorEventArgs(m_id, args_.Exception));
		}
		
		// React to connection loss
		protected void OnStateChange(Object sender_, IxraVoConnectionLayerEventArgs args_)
		{
			// Either event may fire for one connection, so removal must tolerate an ID that is
			// already gone.
			RemoveIfPresent(args_.ID);

			// The connection, the head of the chain the factory built, is disposed through that
			// factory, even if its ID was not in the table. The sender is only the layer that
			// raised the event.
			m_serverPolicyFactory.Dispose(args_.HeadOfChain);
		}
		
		// Remove connection.
		protected void RemoveIfPresent(IxraVoID id_)
		{
			lock (m_connections) {
				if( m_connections.ContainsKey(id_))
				{
					IIxraVoLayer layer = (IIxraVoLayer) m_connections[id_];
					// Removed first, then reported, so listeners never see a connection that is
					// still in the table.
					m_connections.Remove(id_);
					RemoveConnectionNotify(layer, id_);
					
				}
			}
		}

		// Notify a new connection. Like errors, it reaches the handlers on the loop's thread.
		protected void NewConnectionNotify(IIxraVoLayer connection_, IxraVoID connId_)
		{
			IxraVoNewConnectionEventArgs args = new IxraVoNewConnectionEventArgs(m_id, connId_, connection_);
			if( m_loop.InvokeRequired)
			{
				m_loop.DispatchCallbackWithState(m_syncedNewConnectionNotify, args);
			} else {
				SyncedNewConnectionNotify(args);
			}
		}

		// Notify of connection loss.
		protected void RemoveConnectionNotify(IIxraVoLayer connection_, IxraVoID connId_)
		{
			IxraVoRemoveConnectionEventArgs args = new IxraVoRemoveConnectionEventArgs(m_id, connId_, connection_);
			if( m_loop.InvokeRequired)
			{
				m_loop.DispatchCallbackWithState(m_syncedRemoveConnectionNotify, args);
			} else {
				SyncedRemoveConnectionNotify(args);
			}
		}

		// Notify error.
		protected void ErrorNotify(IxraVoServerErrorEventArgs args_) 
		{
			// Off the loop's thread, the event is queued onto the loop, so handlers always run
			// there.
			if( m_loop.InvokeRequired)
			{
				m_loop.DispatchCallbackWithState(new IxraVoVoidObjectDelegate(SyncedErrorNotify), args_);
			} else {
				if(OnError != null)
				{
					OnError(this, args_);
				}
			}
		}
		
		// Notify error (synced).
		protected void SyncedErrorNotify(object args_) 
		{
			// No sync needed.
			if(OnError != null)
			{
				OnError(this, (IxraVoServerErrorEventArgs) args_);
			}
		}
		
		// Notify of connection loss (synced).
		protected void SyncedRemoveConnectionNotify(object args_)
		{
			// No sync needed.
			if(OnRemoveConnection != null)
			{
				OnRemoveConnection(this, (IxraVoRemoveConnectionEventArgs) args_);
			}
		}
		
		// Notify a connection (synced).
		protected void SyncedNewConnectionNotify(object context_)
		{
			// No sync needed.
			if(OnNewConnection != null)
			{
				OnNewConnection(this, (IxraVoNewConnectionEventArgs) context_);
			}
		}
	}
}
