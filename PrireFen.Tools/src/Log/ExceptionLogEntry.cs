using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Log
{
	/// <summary>
	/// Logging of Exceptions.
	/// </summary>
	public class ExceptionLogEntry : BaseLogEntry
	{
		/// <summary>
		/// Exception being logged.
		/// </summary>
		private Exception MyInnerException = null;

		/// <summary>
		/// Name of the exception or category of operation.
		/// </summary>
		private string MyExceptionName = String.Empty;

		/// <summary>
		/// Additional information to include with exception log.
		/// </summary>
		private string MyAdditionalInfo = String.Empty;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inPrimaryLogFile">Log File to write to on Dispose.</param>
		/// <param name="inName">Name set on entry.</param>
		/// <param name="inException">Exception.</param>
		public ExceptionLogEntry(string inPrimaryLogFile, string inName, Exception inException) :
			base(inPrimaryLogFile)
		{
			// ExternalException covers Win32 and COM errors; they only add a trace line, and the
			// entry is stored the same way as any other exception.
			if (inException is System.Runtime.InteropServices.ExternalException) 
			{
				Trace.WriteLine("Win32Error");
			}

			MyInnerException = inException;
			MyExceptionName = inName;
		}

		/// <summary>
		/// Constructor with addtional info.
		/// </summary>
		/// <param name="inPrimaryLogFile">Log File to write to on Dispose.</param>
		/// <param name="inName">Name set on entry.</param>
		/// <param name="inException">Exception.</param>
		/// <param name="inAdditonalInfo">Additanioal information to log.</param>
		public ExceptionLogEntry(string inPrimaryLogFile, string inName, Exception inException, 
			string inAdditonalInfo) :
			base(inPrimaryLogFile)
		{
			MyInnerException = inException;
			MyExceptionName = inName;
			MyAdditionalInfo = inAdditonalInfo;
		}

		/// <summary>
		/// Short description to accompany entry in log file, etc.
		/// </summary>
		public override String ShortDescription
		{
			// Null exception gives an empty string rather than null, so log text never holds a
			// null message.
			get
			{
				String retVal;
				if (MyInnerException != null) 
				{
					retVal = MyInnerException.Message;
				} 
				else
				{
					retVal = String.Empty;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Property.  Returns Severity.Critical.
		/// </summary>
		public override LogEntrySeverity Severity
		{
			// Every exception entry reports Critical, whatever severity the base class would give,
			// so severity filters never drop it.
			get
			{
				//Overriding the severity to be Critical.
				return LogEntrySeverity.Critical;
			}
		}

		/// <summary>
		/// Long description to accompany log entry in log file, in place of 
		/// LogTextValue.
		/// </summary>
		public override String LongDescription
		{
			// Uses the stack trace, which can be null for an exception that was never thrown.
			get
			{
				String retVal;
				if (MyInnerException != null) 
				{
					retVal = MyInnerException.StackTrace;
				}
				else
				{
					retVal = String.Empty;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Name of log entry identified in structured log entry innertext.
		/// </summary>
		public override String Name
		{
			get
			{
				return MyExceptionName;
			}
		}

		/// <summary>
		/// Public Property.
		/// </summary>
		public override bool ForceFlushOnWrite
		{
			// Always true, so the exception text and additional info are flushed as each line is
			// written.
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Writes this entry to its logfile.
		/// </summary>
		/// <param name="LogFile">LogFile to write to.</param>
		public override void WriteToLogFile(String LogFile)
		{
			// Builds the header only when no text was set, giving e.g. "14:03:07:125 [SaveOrder]
			// ".
			if (this._LogTextValue == String.Empty)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append(this._EntryDateTime.ToString("HH:mm:ss:fff "));
				sb.Append("[");
				sb.Append(this.Name);
				sb.Append("] ");
				this._LogTextValue = sb.ToString();
			}

			// Write entry
			LogFileHelper.WriteLinePlain(LogFile, this._LogTextValue, true);

			// Write exception          
			if (MyInnerException!=null) 
			{
				// ToString includes type, message, inner exceptions and stack trace, so this line
				// repeats what the long description holds.
				LogFileHelper.WriteLinePlain(LogFile, MyInnerException.ToString(), ForceFlushOnWrite);
			}

			// A null additional info is not equal to String.Empty, so a null passed to the
			// constructor reaches the write call.
			if (MyAdditionalInfo != String.Empty)
			{
				LogFileHelper.WriteLinePlain(LogFile, MyAdditionalInfo, ForceFlushOnWrite);
			}
		}

		/// <summary>
		/// Disposes of managed resources in this class.
		/// </summary>
		public override void Dispose()
		{
			// Drops the exception reference before the base dispose so a held entry does not keep
			// the exception graph alive.
			MyInnerException = null;
			base.Dispose();
		}
	}
}
