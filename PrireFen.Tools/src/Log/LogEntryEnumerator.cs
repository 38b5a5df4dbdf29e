using System.Windows.Forms;
using System.Collections;
using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Log
{
	/// <summary>
	/// Class for enumerating all Log Entries.
	/// </summary>
	internal class LogEntryEnumerator : IEnumerator
	{
		#region Members

		/// <summary>
		/// If true will iterate log entries in reverse order.
		/// </summary>
		private bool FollowCurrentMarker = true;

		/// <summary>
		/// The current key.
		/// </summary>
		private int keyPos = -1;

		/// <summary>
		/// Current Min key.
		/// </summary>
		private int minKey = -1;

		/// <summary>
		/// Current Max key.
		/// </summary>
		private int maxKey = -1;
		
		/// <summary>
		/// Current min key rolled out of log.
		/// </summary>
		private int lastMinKey = 0;

		/// <summary>
		/// The current Current Key Size.
		/// </summary>
		private int currentKeyPos = 0;

		/// <summary>
		/// The current entry.
		/// </summary>
		private ILogEntry currentEntry = null;

		/// <summary>
		/// Minimum severity for log entries returned.
		/// </summary>
		private LogEntrySeverity MyMinSeverity = LogEntrySeverity.Trace;

		#endregion

        #region Constructor

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public LogEntryEnumerator() : this(true, LogEntrySeverity.Trace) {}

		/// <summary>
		/// Constructor with Severity input.
		/// </summary>
		/// <param name="inMinSeverity">Minimum severity level for log entries.</param>
		public LogEntryEnumerator(LogEntrySeverity inMinSeverity) : this(true, inMinSeverity) {}

		/// <summary>
		/// Constructor with Reverse input.
		/// </summary>
		/// <param name="inReverse">If true, iterates backwards through list showing latest entry first.</param>
		public LogEntryEnumerator(bool inReverse) : this(inReverse, LogEntrySeverity.Trace) {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inReverse">If true, iterates backwards through list showing latest entry first.</param>
		/// <param name="inMinSeverity">Minimum severity to log.</param>
		public LogEntryEnumerator(bool inReverse, LogEntrySeverity inMinSeverity)
		{
			// True walks from the newest key down to zero; false walks from zero up to the newest.
			FollowCurrentMarker = inReverse;
			MyMinSeverity = inMinSeverity;
		}

		#endregion

		#region Methods and Properties

		/// <summary>
		/// Current Position within backed arraylist
		/// </summary>
		private int CurrentPos { get {return keyPos - currentKeyPos;}}

		/// <summary>
		/// Current Position within backed arraylist with offset.
		/// </summary>
		private int BackPos { get { return (keyPos);} }

		/// <summary>
		/// Is Get Current the Current or a back entry?
		/// </summary>
		private bool IsCurrent { get { return (keyPos >=currentKeyPos);} }

		/// <summary>
		/// Moves to next entry.
		/// </summary>
		/// <returns></returns>
		private bool MoveNextEntry() 
		{
			bool retVal = false;

			// First time through, set up key pos
			if (keyPos == -1) 
			{
				// The count of current entries is taken first and becomes the boundary between
				// rolled-out keys and current keys.
				currentKeyPos = LogEntryManager.GetDataSourceCount(false);
				lastMinKey = LogEntryManager.GetDataSourceCount(true);
				// Keys span rolled-out entries then current ones; e.g. 3 current and 4 rolled out
				// give keys 0 to 6.
				int currentMaxKey = currentKeyPos + lastMinKey;
				if (FollowCurrentMarker) 
				{
					// In reverse minKey holds the start (highest) and maxKey the end (zero), so
					// the bounds checks below swap their roles.
					minKey = currentMaxKey - 1;
					maxKey = 0;
				} 
				else 
				{
					minKey = 0;
					maxKey = currentMaxKey - 1;
				}

				keyPos = minKey;
				// With no entries at all the first call returns false and nothing is read.
				if (currentMaxKey > 0) retVal = true;
			}
			else 
			{
				// Set next position depending on iterator directions (back or front).
				if (FollowCurrentMarker) 
				{
					keyPos--;
					// The counts are captured once per pass; entries added or rolled out during
					// iteration are not seen until Reset.
					if (keyPos >= maxKey && keyPos <= minKey) retVal = true;
				} 
				else 
				{
					keyPos++;
					if (keyPos >= minKey && keyPos <= maxKey) retVal = true;
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Required for iteration.
		/// </summary>
		public void Reset()
		{
			// Forces the next MoveNext to re-read both counts from LogEntryManager.
			keyPos = -1;
		}

		/// <summary>
		/// Required for iteration.
		/// </summary>
		public object Current 
		{ 
			get 
			{
				return currentEntry;
			}
		}


		/// <summary>
		/// Move to next item.
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			bool retVal = false;
			// Skips entries below the minimum severity; a null entry stops the skipping and is
			// returned as Current.
			do
			{
				retVal = MoveNextEntry();
				if (retVal) 
				{
					if (IsCurrent) 
					{
						currentEntry = LogEntryManager.GetLogEntry(CurrentPos, true);
					} 
					else 
					{
						currentEntry = LogEntryManager.GetLogEntry(BackPos, false);
					}
				}
			} while (retVal && currentEntry != null && !currentEntry.IsMinSeverity(MyMinSeverity));
			
			return retVal;
		}

		#endregion
	}
}
