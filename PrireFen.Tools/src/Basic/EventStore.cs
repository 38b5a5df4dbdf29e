using System;
using System.Threading;
using System.Diagnostics;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Summary description for EventStore.
	/// </summary>
	public class EventStore
	{

		private static bool								_IsLogShutdown					= false;
		private static bool								_IsShutdown						= false;
		private static bool								_IsStartupComplete				= false;
		private static ManualResetEvent					_SystemShutdownEvent			= new ManualResetEvent(false);
		private static ManualResetEvent					_SystemLogShutdownEvent			= new ManualResetEvent(false);
		/// <summary>
		/// Manual-reset events stay signalled once set, so any later waiter passes straight through
		/// until Reset is called.
		/// </summary>
		public  static ManualResetEvent					SplashStartupCompleteEvent		= new ManualResetEvent(false);
		public	static ManualResetEvent					ComponentManagerStartupCompleteEvent = new ManualResetEvent(false);
		public	static ManualResetEvent					LoadLayoutsCompleteEvent		= new ManualResetEvent(false);
		public	static ManualResetEvent					StartupCompleteEvent			= new ManualResetEvent(false);
		private static ManualResetEvent					_MainWindowCompleteEvent		= new ManualResetEvent(false);
		public	static ManualResetEvent					GuiComponentsCompleteEvent		= new ManualResetEvent(false);
		private	static EventStore						_Instance						= null;

		public static bool WaitMainWindow()
		{
			// Blocks with no timeout until FireMainWindowComplete has been called.
			bool signalled = _MainWindowCompleteEvent.WaitOne();
			Trace.WriteLine(string.Format("WaitMainWindow3: {0}",DateTime.Now.ToLongTimeString()));
			return signalled;

		}

		public static void FireMainWindowComplete()
		{
			Trace.WriteLine(string.Format("FireMainWindowComplete1: {0}",DateTime.Now.ToLongTimeString()));
			_MainWindowCompleteEvent.Set();
		}

		/// <summary>
		/// Exposed only as a WaitHandle so callers can wait on shutdown but cannot set or reset it.
		/// </summary>
		public static System.Threading.WaitHandle SystemShutdownEvent
		{
			get { return _SystemShutdownEvent; }
		}
		public static bool IsLogShutdown
		{
			get { return _IsLogShutdown; }
		}
		public static bool IsShutdown
		{
			get { return _IsShutdown; }
		}

		public static bool IsStartupComplete
		{
			get { return _IsStartupComplete; }
		}

		public static void FireLogShutdown()
		{
			_IsLogShutdown = true;
			_SystemLogShutdownEvent.Set();
		}

		/// <summary>
		/// The flag is set before the event so a thread woken by the event already sees IsShutdown
		/// as true.
		/// </summary>
		public static void FireShutdown()
		{
			_IsShutdown = true;
			_SystemShutdownEvent.Set();
		}

		public static void FireStartupComplete()
		{
			_IsStartupComplete = true;
			StartupCompleteEvent.Set();
		}

		static EventStore()
		{
			_Instance = new EventStore();
		}

		public static EventStore Instance
		{
			get { return _Instance; }
		}

		//=================================================================================
		public static bool WaitEvent(ManualResetEvent Event)
		{			
			return WaitEvent(Event, Timeout.Infinite);
		}

		/// <summary>
		/// Wait on an Event.
		/// </summary>
		/// <param name="Event">Event.</param>
		/// <param name="Timeout">Timout to wait for.</param>
		/// <returns>True if set, else false if timed out.</returns>
		public static bool WaitEvent(ManualResetEvent Event, int Timeout)
		{
			if ( Event != null )
			{
				// Any negative timeout counts as infinite here.
				if (Timeout > -1) // Not infinite
				{
					return Event.WaitOne(Timeout,false);
				}
				else
				{
					return Event.WaitOne();
				}
			}
			else
			{
				return false;
			}
		}
		//=================================================================================
		public static int WaitAnyEvents(ManualResetEvent[] Events)
		{
			return WaitAnyEvents(Events, Timeout.Infinite);
		}

		/// <summary>
		/// Wait on n Events until 1 is set.
		/// </summary>
		/// <param name="Events">Array of Events.</param>
		/// <param name="Timeout">Timout to wait for.</param>
		/// <returns>Array Index of Event that was Signalled first, else 258 if timed out</returns>
		public static int WaitAnyEvents(ManualResetEvent[] Events, int Timeout)
		{
			if ( Events == null )
			{
				// A null array reports the same value as a timeout, 258.
				return WaitHandle.WaitTimeout;
			}
			else if (Timeout > -1) // Not infinite
			{
				// WaitAny returns the lowest index among events already signalled, not necessarily
				// the first one set.
				return WaitHandle.WaitAny(Events, Timeout, false);
			}
			else
			{
				return WaitHandle.WaitAny(Events);
			}
		}

		//=================================================================================
		public static bool WaitAllEvents(ManualResetEvent[] Events)
		{
			return WaitAllEvents(Events, Timeout.Infinite);
		}

		/// <summary>
		/// Wait on n Events until All are Signalled.
		/// </summary>
		/// <param name="Events">Array of Events.</param>
		/// <param name="Timeout">Timout to wait for.</param>
		/// <returns>True if all are signalled, else false if timed out</returns>
		public static bool WaitAllEvents(ManualResetEvent[] Events, int Timeout)
		{
			// A null array reports false, the same as a timeout.
			if ( Events == null )
			{
				return false;
			}
			else if (Timeout > -1) // Not infinite
			{
				return WaitHandle.WaitAll(Events, Timeout, false);
			}
			else
			{
				return WaitHandle.WaitAll(Events);
			}
		}

		public static void SetEvent(ManualResetEvent Event)
		{
			Event.Set();
		}

		public static void ResetEvent(ManualResetEvent Event)
		{
			Event.Reset();
		}
	}
}
