using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace PrireFen.Tools.Log {
	public class LogFileHelper {
		public enum LogFileType { StandardLogFile, PlainTextFile}

		// Global database of open LogFiles. Seems to me that multiple instances of the same file
		// is wrong so wrapped in a static interface.
		private static Hashtable LogFileHelperCollection = new Hashtable();

		protected class LogFileHelperData {
			private StreamWriter LogWriter= null ;
			private string _FileName= "";
			private string _FileKey= "";
			private string _FileDescription= "";
			private Encoding _Encoding ;
			private bool _AutoFlush= false ;
			public bool _AddTime= false;
			public bool _AddDate= false ;
			public bool _AddThread= false ;
			public bool AlsoTrace= false;
			public bool AddDescription= false ;

			#region Public properties
			/// <summary>
			/// Both accessors dereference LogWriter, so they can only be used after a successful
			/// Open.
			/// </summary>
			public bool AutoFlush {
				get {
					return LogWriter.AutoFlush ;
				 }
				set {
					LogWriter.AutoFlush = value ;
					_AutoFlush= value ;
				 }
			}

			public string FileName {
				get {
					return _FileName;
				 }
			}

			public string FileKey {
				get {
					return _FileKey;
				}
			}

			public string FileDescription {
				get {
					return _FileDescription;
				}
			}

			public Encoding Encoding {
				get {
					return _Encoding ;
				}
			}
			#endregion


			public LogFileHelperData(LogFileHelper.LogFileType type, string inFileName, string inFileKey, string inDescription, Encoding inEncoding, bool inAlsoTrace, bool inAutoFlush) {
				InitLog(type, inFileName, inFileKey, inDescription, inEncoding, inAlsoTrace, inAutoFlush) ;
			}

			private void InitLog(LogFileHelper.LogFileType type , string inFileName, string inFileKey, string inDescription, Encoding inEncoding, bool inAlsoTrace, bool inAutoFlush) {
				switch ( type ) {
					// StandardLogFile prefixes time and thread and writes open and close banners.
					// PlainTextFile writes values unchanged.
					case LogFileType.StandardLogFile :
						_AddDate= false ;
						_AddTime= true ;
						_AddThread= true ;
						AddDescription= true ;
						break ;
					case LogFileType.PlainTextFile :
						_AddDate= false ;
						_AddTime= false ;
						_AddThread= false ;
						AddDescription= false ;
						break ;
					default:
						break ;
				}
				_FileName= inFileName ;
				_FileKey= inFileKey ;
				_FileDescription= inDescription ;
				_Encoding= inEncoding;
				// The flag is only stored here. Open applies it to the writer once the writer
				// exists.
				_AutoFlush= inAutoFlush ;
				AlsoTrace = inAlsoTrace ;
			}

			/// <summary>
			/// Builds a line that consists of optional time (does not clear the entry)
			/// </summary>
			private string BuildTPLine(string Value) {
				StringBuilder TheLine = new StringBuilder();
				// Date and time together give "yyyy/MM/dd HH:mm:ss:fff ". The thread block follows
				// with no space, for example "14:03:07:125 [Worker]text".
				if ( _AddDate && _AddTime) {
					TheLine.Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:fff "));
				} else if ( _AddDate ) {
					TheLine.Append(DateTime.Now.ToString("yyyy/MM/dd ")); 
				} else if ( _AddTime ) {
					TheLine.Append(DateTime.Now.ToString("HH:mm:ss:fff ")); 
				}
				if ( _AddThread) {
					TheLine.Append("[");
					TheLine.Append(System.Threading.Thread.CurrentThread.Name);
					TheLine.Append("]");
				}
				TheLine.Append(Value);
				return TheLine.ToString() ;
			}

			/// <summary>
			/// Common method for writing a line of text to a logfile.
			/// </summary>
			public void Write(string Value ) {
				LogWriter.Write(BuildTPLine(Value));
				if (AlsoTrace) {
					// Trace receives the bare value without the time or thread prefix.
					Trace.Write(Value);
				}
			}

			/// <summary>
			/// Common method for writing a line of text to a logfile.
			/// </summary>
			public void WriteLinePlain(string Value, bool ForceFlush ) {
				// This bypasses BuildTPLine, so the line goes out exactly as given whatever the
				// prefix flags are.
				LogWriter.WriteLine(Value);
				if (AlsoTrace) {
					Trace.WriteLine(Value);
				}
				if ( ForceFlush) {
					LogWriter.Flush() ;
				}
			}

			/// <summary>
			/// Common method for writing a line of text to a logfile.
			/// </summary>
			public void WriteLine(string Value ) {
				LogWriter.WriteLine(BuildTPLine(Value));
				if (AlsoTrace) {
					Trace.WriteLine(Value);
				}
			}

			/// <summary>
			/// Common method for writing a line of text to a logfile.
			/// </summary>
			public void WriteException(string PreMsg , Exception e) {
				string MyValue= BuildTPLine(PreMsg);
				LogWriter.WriteLine(MyValue);
				if (AlsoTrace) {
					// Unlike Write and WriteLine, trace here receives the prefixed line.
					Trace.WriteLine(MyValue);
				}
				MyValue= e.ToString();
				LogWriter.WriteLine(MyValue);
				if (AlsoTrace) {
					Trace.WriteLine(MyValue);
				}
				// An exception is always flushed immediately, regardless of AutoFlush, so it is on
				// disk if the process then dies.
				LogWriter.Flush();

			}

			/// <summary>
			/// Common method for flush.
			/// </summary>
			public void Flush() {
				LogWriter.Flush();
			}

			/// <summary>
			/// Common method for opening a log file using a streamwriter.
			/// </summary>
			public bool Open(bool append) {
				try {
					if ( LogWriter == null ) {
						// The append flag selects between appending and truncating. 400 is the
						// writer buffer size.
						LogWriter = new StreamWriter(FileName,append,Encoding, 400);
						LogWriter.AutoFlush= _AutoFlush ;
						if ( AddDescription ) {
							// The banner goes through WriteLine, so it carries the time and thread
							// prefix. It is also flushed so the opening is recorded even if
							// nothing else is flushed.
							WriteLine(string.Format("<<< -{0} OPENING- >>>", FileDescription)) ;
							LogWriter.Flush();
						}
					}
					return true;
				}
				catch {
					return false;
				}
			}

			/// <summary>
			/// Common method for closing a log file using a streamwriter.
			/// </summary>
			public void Close() {
				if ( LogWriter != null ) {
					if ( AddDescription ) {
						// The closing banner must be written before Close while the writer still
						// exists.
						WriteLine(string.Format("<<< -{0} CLOSING- >>>", FileDescription)) ;
					}
					LogWriter.Flush();
					LogWriter.Close();
					LogWriter= null ;
				}
			}
		}


		/// <summary>
		///Helper to call specific log
		/// </summary>
		public void AddTime(string FileKey, bool Value) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData._AddTime = Value ;
			}
		}

		/// <summary>
		/// Helper to call specific log
		/// </summary>
		public void AddDate(string FileKey, bool Value) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData._AddDate = Value ;
			}
		}

		/// <summary>
		/// Helper to call specific log
		/// </summary>
		public void AddThread(string FileKey, bool Value) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData._AddThread = Value ;
			}
		}

		/// <summary>
		/// Helper to call specific log
		/// </summary>
		public static bool IsOpen(string FileKey) {
			lock ( LogFileHelperCollection) {
				if ( LogFileHelperCollection.ContainsKey(FileKey)) {
					return true;
				}
				return false ;
			}
		}

		/// <summary>
		/// Helper to call specific log
		/// </summary>
		public static void AlsoSendToTrace(string FileKey, bool AlsoTrace) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( LogFileHelperCollection.ContainsKey(FileKey)) {
					LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
					LogFileHelperData.AlsoTrace= AlsoTrace;
				}
			}
		}

		/// <summary>
		/// Open a specific log file 
		/// </summary>
		public static bool OpenAppend(LogFileHelper.LogFileType type, string FileName, string FileKey, string Description, Encoding Encoding, bool AlsoTrace, bool AutoFlush) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				// If the key is already open, the call returns true without comparing file name,
				// mode or settings. The first open under a key wins.
				if ( LogFileHelperCollection.ContainsKey(FileKey)) {
					return true;
				}
				LogFileHelperData= new LogFileHelperData(type, FileName, FileKey, Description, Encoding, AlsoTrace, AutoFlush) ;
				if ( LogFileHelperData.Open(true) ) {
					LogFileHelperCollection[FileKey]= LogFileHelperData ;
					return true ;
				}
				return false ;
			}
		}

		/// <summary>
		/// Open a specific log file 
		/// </summary>
		public static bool OpenOverwrite(LogFileHelper.LogFileType type, string FileName, string FileKey, string Description, Encoding Encoding, bool AlsoTrace, bool AutoFlush) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( LogFileHelperCollection.ContainsKey(FileKey)) {
					return true;
				}
				LogFileHelperData= new LogFileHelperData(type, FileName, FileKey, Description, Encoding, AlsoTrace, AutoFlush) ;
				if ( LogFileHelperData.Open(false) ) {
					LogFileHelperCollection[FileKey]= LogFileHelperData ;
					return true ;
				}
				return false ;
			}
		}

		/// <summary>
		/// Open a specific log file 
		/// </summary>
		public static bool OpenFlushingAppend(LogFileHelper.LogFileType type, string FileName, string FileKey, string Description) {
			// This opens in UTF-8 with trace echo and auto-flush on.
			return OpenAppend(type, FileName, FileKey, Description, Encoding.UTF8, true, true);
		}

		/// <summary>
		/// Open a specific log file 
		/// </summary>
		public static bool OpenLogAppend(LogFileHelper.LogFileType type, string FileName, string FileKey) {
			// The key is reused as the banner description. Trace is on and auto-flush is off.
			return OpenAppend(type, FileName, FileKey, FileKey, Encoding.UTF8, true, false);
		}

		/// <summary>
		/// Close a specific log file 
		/// </summary>
		public static bool CloseLog(string FileKey) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					// Closing a key that is not open counts as success.
					return true ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				// The file is closed under the lock before the key is removed, so no other thread
				// can write to a closed writer through this table.
				LogFileHelperData.Close() ;

				LogFileHelperCollection.Remove(FileKey);

				LogFileHelperData= null ;
				return true ;
			}
		}

		/// <summary>
		/// Write text to specific open log
		/// </summary>
		public static void  Write(string FileKey, string Value) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				// Writes to a key that is not open are dropped without error.
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData.Write(Value);
			}
		}
		/// <summary>
		/// Method for writing a line of text to plain open logfile.
		/// </summary>
		public static void WriteLinePlain(string FileKey, string Value , bool ForceFlush) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData.WriteLinePlain(Value, ForceFlush);
			}
		}

		/// <summary>
		/// Write text to specific open log
		/// </summary>
		public static void WriteLine(string FileKey, string Value) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData.WriteLine(Value);
			}
		}

		/// <summary>
		/// Flush specific open log
		/// </summary>
		public static void Flush(string FileKey) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData.Flush();
			}
		}

		/// <summary>
		/// Flush every open log
		/// </summary>
		public static void FlushAll() {
			lock ( LogFileHelperCollection) {
				foreach ( LogFileHelperData LogFileHelperData in LogFileHelperCollection.Values) {
					LogFileHelperData.Flush();
				}
			}
		}

		/// <summary>
		/// Exception writer for specific log
		/// </summary>
		public static void WriteException(string FileKey, string PreMsg, Exception e) {
			LogFileHelperData LogFileHelperData;
			lock ( LogFileHelperCollection) {
				if ( !LogFileHelperCollection.ContainsKey(FileKey)) {
					return ;
				}
				LogFileHelperData= (LogFileHelperData) LogFileHelperCollection[FileKey];
				LogFileHelperData.WriteException(PreMsg, e);
			}
		}

		/// <summary>
		/// The name to be used for general system logging.
		/// </summary>
		public static string SystemLogKey = ConstFiles.SystemLog;

	}
}
