using System;
using System.Collections;

using PrireFen.Tools.Collections;

using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Log.Interfaces
{
	//*************************************
	/// <summary>
	/// This class provides base access to log entries.
	/// </summary>
	public interface ILogEntryManager
	{
		//*************************************
		/// <summary>
		/// Gets SyncroRoot for synchronized access
		/// </summary>
		object SyncRoot{get;}
		//*************************************
		/// <summary>
		/// Adds a log Entry.
		/// </summary>
		void AddLogEntry(ILogEntry entry);
		//*************************************
		/// <summary>
		/// Gets the count of entries
		/// </summary>
		int Count{get;}
		//*************************************
		/// <summary>
		/// Must raise when new log entry has inserted.
		/// </summary>
		event EventHandler NewLogEntry;
		//*************************************
		/// <summary>
		/// Maximum number of entries are to be kept.
		/// </summary>
		int MaxHistory {set; get;}
		//*************************************
		/// <summary>
		/// Stream enumerator
		/// </summary>
		IEnumerator GetEnumerator();
	}
}
