using System;
using PrireFen.Tools.Log;
using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Log
{
	/// <summary>
	/// Create an EventArgs wrapper for ILogEntry instances.
	/// </summary>
	public class LogEntryEventArgs : System.EventArgs
	{
		/// <summary>
		/// Holds the entry passed to the constructor; the class exposes no member that reads it
		/// back.
		/// </summary>
		private ILogEntry MyEntry = null;
		/// <summary>Class constructor.</summary>
		/// <param name="inEntry">Log Entry.</param>
		public LogEntryEventArgs(ILogEntry inEntry) 
		{
			MyEntry = inEntry;
		}
	}
}
