using System;
using System.Threading;
using System.Collections;

using PrireFen.Tools.Log.Interfaces;
using PrireFen.Tools.Basic;
using PrireFen.Tools.Config;



namespace PrireFen.Tools.Log
{
    public class LogEntryManager : ILogEntryManager, IDisposable
    {
        public delegate void offgui_DelegatePanelMessage( string message );
        private static offgui_DelegatePanelMessage   theMessagePanel = null;
        private static Thread					m_Thread						= null;
        private static AutoResetEvent			m_StartEvent					= null;
        private static AutoResetEvent			m_StopEvent						= null;

        private static ManualResetEvent			m_QuitEvent						= null;

        private static readonly int startLimit = 0;
        /// <summary>
        /// Starts at 501 until UpdateFromConfig replaces it with the configured value, which
        /// defaults to 500.
        /// </summary>
        private static int maxHistoryItemCount = 501;

        private static LogEntrySeverity s_minimumLevelToLog = LogEntrySeverity.Info;

        private static LogEntrySeverity s_minimumLevelToWrite = LogEntrySeverity.Trace;

        private static Queue		s_newLogs							= null;
        private static ArrayList		m_currentItems						= null;
        private static ArrayList		m_loggedItems						= null;
        private static Hashtable		s_ItemCache							= null;
        private static LogEntryManager			defaultLogEntryManager				= null;
        private static EventHandler		s_NewLogEntry						= null;
        private static int				s_lastID							= -1;

        /// <summary>
        /// Builds all shared state and starts the single background log thread the first time the
        /// type is used.
        /// </summary>
        static LogEntryManager()
        {
            // Initialize the objects
            s_newLogs							= new Queue();
            m_loggedItems						= new ArrayList();
            m_currentItems						= new ArrayList();
            s_ItemCache							= HashtableFactory.New(HashtableHelper.EstimatedBucketCount(1000));
            defaultLogEntryManager				= new LogEntryManager();

            m_Thread							= new Thread(ManageLogFunc);
            m_StartEvent						= new AutoResetEvent(false);
            m_StopEvent							= new AutoResetEvent(false);
            m_QuitEvent							= new ManualResetEvent(false);

            // A background thread does not keep the process alive, so entries still queued at exit
            // can be lost.
            m_Thread.IsBackground				= true;
            m_Thread.Start();
        }


        /// <summary>
        ///<para>(Static Method)</para>
        ///
        /// <para>This method starts the whole process off for the LogEntryManager. If this call is 
        /// not made a majority of the logging functionlity will be inaccessible.</para>
        /// </summary>
        public static void UpdateFromConfig()
        {		
            string usrMinLogEntrySeverity = 
                ConfigHelper.Config.GetString(LogEntrySeverity.Info.ToString(),
                    "CONFIG", "LOGMANAGER", "MINSEVERITY");

            string usrMinLogFileEntrySeverity = 
                ConfigHelper.Config.GetString(LogEntrySeverity.Trace.ToString(),
                    "CONFIG", "LOGFILE", "MINSEVERITY");

            // Only the limit is changed here; existing history is trimmed only through the
            // MaxHistory setter.
            maxHistoryItemCount = ConfigHelper.Config.GetInt(500, "CONFIG", "LOGMANAGER", "HISTORY");
					
            // Each value is passed by ref, so an unknown severity string is expected to leave the
            // current level in place.
            StringHelper.ConvertToLogEntrySeverity(usrMinLogEntrySeverity, ref s_minimumLevelToLog);
            StringHelper.ConvertToLogEntrySeverity(usrMinLogFileEntrySeverity, ref s_minimumLevelToWrite);
        }

        private void InitalizeLogs()
        {
        }

        ///<summary>
        ///<para>(Static Method)</para>
        ///
        /// <para>This method recieves the default LogEntryManager class; this is a static singleton 
        /// reference. At any point while the program is alive this method will return the same 
        /// instance of the LogEntryManager class.</para>
        /// </summary>
        public static LogEntryManager	Instance
        {
            get
            {
                return defaultLogEntryManager;
            }
        }
        public void InitPanelMessage(offgui_DelegatePanelMessage inMessagePanel)
        {
            theMessagePanel = inMessagePanel;
        }

        #region Chain Handler Methods

        ///<summary>
        ///<para>(Static Method)</para>
        ///
        /// <para>Each instance of a LogEntryManager object is automatically hooked into a chain; this
        /// method is the main access point for the chain. Placing a log into the chain will make
        /// sure that it is complete and show up in the main log page.</para>
        /// </summary>
        public static void Add(ILogEntry entry)
        {
            // If the log archive manager has not been initalized yet, don't write the events.

            if (s_newLogs == null)
            {				
            }
            else
            {
                // Setting the AutoResetEvent under the same lock wakes the worker at least once
                // for every batch of entries.
                lock (s_newLogs.SyncRoot)			// Lock the new log chain, so no other thread
                {									// can be running around inside of it.
                    s_newLogs.Enqueue(entry);		// Add the new log, to the back of the chain.

                    // Several Adds before the worker wakes collapse into one signal; the worker
                    // then drains the whole queue, so nothing is missed.
                    m_StartEvent.Set();
                }
            }					
        }
        private static void TruncateHistory()
        {
            lock (defaultLogEntryManager.SyncRoot)
            {
                int	Count					= m_loggedItems.Count;
                // With 510 items and a limit of 500, the oldest 10 are disposed and removed, and
                // the newest 500 are kept.
                int	Difference				= Count - maxHistoryItemCount;

                if (0 < Difference)
                {
                    for (int i = 0; i < Difference; ++i)
                    {
                        ILogEntry oldEntry = m_loggedItems[i] as ILogEntry;

                        if (oldEntry != null)
                        {
                            s_ItemCache.Remove(oldEntry.ID);
                            oldEntry.Dispose();							
                        }

                        m_loggedItems[i] = null;
                    }

                    m_loggedItems.RemoveRange(0, Difference);
                }
            }
        }

        /// <summary>
        /// Takes one entry from the queue and returns true while more remain; the queue lock is
        /// released before writing so Add never waits on file I/O.
        /// </summary>
        private static bool HandleNextLog()
        {
            bool result = false;
            ILogEntry entry = null;

            // Run through all of the new logs and move them one by one.
            lock (s_newLogs.SyncRoot)				// Lock the new log chain, so no other thread
            {										// can be running around inside of it.
                if (s_newLogs.Count > 0)			// Remove the log from the front of the chain.
                {			
                    entry = (ILogEntry) s_newLogs.Dequeue();
                    result = s_newLogs.Count > 0;			// Store result of new log count
                }
            }

            // Entries below the level to log (Info until UpdateFromConfig) are dequeued and
            // dropped; those kept are written when they reach the level to write.
            if (entry != null && entry.IsMinSeverity(s_minimumLevelToLog))
            {
                // write to log
                if (entry.IsMinSeverity(s_minimumLevelToWrite))
                    entry.WriteToLog();

                // keep it in the history, where the enumerator and the indexer find it
                lock (defaultLogEntryManager.SyncRoot)
                {
                    entry.ID = ++s_lastID;
                    m_loggedItems.Add(entry);
                    s_ItemCache[entry.ID] = entry;
                    TruncateHistory();
                }
                EventHandler newLogEntry = s_NewLogEntry;
                if (newLogEntry != null)
                    newLogEntry(defaultLogEntryManager, new LogEntryEventArgs(entry));

                string strMessage = entry.ShortDescription;

                // The panel delegate runs on the log thread, so a Windows Forms callback must
                // marshal to the UI thread itself.
                if (entry.IsMinSeverity(LogEntrySeverity.Warning) && theMessagePanel != null)
                {
                    theMessagePanel(strMessage);
                }
            }

            return result;
        }
        
        #endregion

        #region Notification Methods
        static void ManageLogFunc()
        {
            Thread.CurrentThread.Name = "Log";
            Thread.CurrentThread.IsBackground = true;
            LogFileHelper.WriteLine(ConstFiles.SystemLog, "Started ManageLogFunc Thread");
            // The quit event is first so WaitAny returns its index 0 when quit and new entries are
            // both signalled, and shutdown wins.
            WaitHandle[] waitArray = new WaitHandle[]{m_QuitEvent, m_StartEvent };

            // Index used for WaitAny operation
            int index = -1;

            while (!EventStore.IsLogShutdown)
            {
                try
                {
                    index = WaitHandle.WaitAny(waitArray);
                    if (index == 0)			// Are we quiting
                    {
                        break;						// Break the loop
                    }

                    while (HandleNextLog())
                    {
                        if (EventStore.IsLogShutdown)
                        {
                            break;
                        }
                    }

                }
                catch(Exception errInErr)
                {
                    // Catching here keeps the log thread alive; a failing entry is lost, but the
                    // loop goes on.
                    LogFileHelper.Write(ConstFiles.SystemLog, errInErr.Message);
                    LogFileHelper.WriteException (ConstFiles.SystemLog, "Exception in Log Entry Manager Thread", errInErr);
                }
            }
            // Signalled when the loop ends, so any thread waiting on the stop event learns that
            // logging has finished.
            m_StopEvent.Set();
            LogFileHelper.WriteLine(ConstFiles.SystemLog, "Terminated Thread");
        }

        #endregion
        #region Admin Methods

        internal static ILogEntry GetLogEntry(int Loc, bool Current)
        {
            if (Current)
            {
                // The flag selects m_loggedItems when true and m_currentItems when false, and Loc
                // is not range-checked.
                return (ILogEntry)m_loggedItems[Loc];
            }
            else
            {
                return (ILogEntry)m_currentItems[Loc];
            }
        }

        internal static int GetDataSourceCount(bool Current)
        {
            if (Current)
            {
                return m_loggedItems.Count;
            }
            else
            {
                return m_currentItems.Count;
            }
        }

        public ILogEntry this[int ID]
        {
            get
            {
                lock (SyncRoot)
                {
                    if (s_ItemCache.ContainsKey(ID))
                        return (ILogEntry)s_ItemCache[ID];

                    return null;
                }
            }
        }


        /// <summary>
        /// Every lock on history and cache uses the cache's SyncRoot, so one lock guards
        /// m_loggedItems, s_ItemCache and the handler list.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return s_ItemCache.SyncRoot;
            }
        }

        public int MaxHistory
        {
            get
            {
                return maxHistoryItemCount;
            }
            set
            {
                // TruncateHistory takes the same lock again; Monitor is re-entrant, so this does
                // not deadlock.
                lock (SyncRoot)
                {	
                    if (maxHistoryItemCount != value)
                    {
                        maxHistoryItemCount = value;
                        TruncateHistory();
                    }
                }
            }
        }
        #endregion

        #region Helper Methods

        #endregion

        #region ILogEntryManager Members

        public void AddLogEntry(ILogEntry entry)
        {
            Add (entry);
        }

        /// <summary>
        /// Walks the history newest first, every severity included.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new LogEntryEnumerator();
        }

        #endregion

        #region Event Handler Managment

        public int Count
        {
            get
            {
                return m_loggedItems.Count;
            }
        }

        public event EventHandler NewLogEntry
        {
            add { lock (SyncRoot) { s_NewLogEntry += value; } }
            remove { lock (SyncRoot) { s_NewLogEntry -= value; } }
        }

        #endregion


        /// <summary>
        ///<para>(Static Method)</para>
        ///
        /// <para>This method does the final shutdown of the thread and class. This method will
        /// block caller until after the thread is completely shutdown. Only call this during the
        /// final shut down of the objects host program.</para>
        /// </summary>
        public static void Stop()
        {
            // Gives the worker one second to leave on its own before aborting it.
            m_QuitEvent.Set();
            Thread.Sleep(1000);
            if (m_Thread.IsAlive) m_Thread.Abort();
        }


        #region IDisposable Members

        public void Dispose()
        {	
            m_QuitEvent.Set();
            Thread.Sleep(100);

            if (m_Thread.IsAlive)
                m_Thread.Abort();

            if (s_newLogs != null)
            {
                // This locks the queue object, while Add locks its SyncRoot, so the two do not
                // exclude each other.
                lock (s_newLogs)
                {
                    s_newLogs.Clear();
                    s_newLogs = null;
                }
            }           

            if (defaultLogEntryManager != null && defaultLogEntryManager.SyncRoot != null)
            {
                lock (defaultLogEntryManager.SyncRoot)
                {
                    m_loggedItems.Clear();
                    m_currentItems.Clear();
                    s_ItemCache.Clear();
                }
            }

            // Clears the statics shared by the whole process, so later static calls on this type
            // fail with null references.
            s_newLogs							= null;
            m_currentItems						= null;
            m_loggedItems						= null;
            s_ItemCache							= null;
            defaultLogEntryManager				= null;
            s_NewLogEntry						= null;

            m_StartEvent = null;
            m_QuitEvent  = null;
        }

        #endregion
    }
}
