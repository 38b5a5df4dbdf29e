using System;
using System.Text;
using System.Threading;
using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Log {
    /// <summary>
    /// Base class for Log Interface with framework introduced properties.
    /// </summary>
    public class BaseLogEntry : ILogEntry, IDisposable {
        #region Protected Variables
        /// <summary>_EntryDateTime</summary>
        protected DateTime _EntryDateTime= DateTime.Now;
        /// <summary>_ID</summary>
        protected int _ID= -1;
        /// <summary>_PrimaryLogFile</summary>
        protected string _PrimaryLogFile= string.Empty ;
        /// <summary>_AdditionalLogFiles</summary>
        protected string[] _AdditionalLogFiles= null ;
        /// <summary>_ThreadName</summary>
        protected string _ThreadName= Thread.CurrentThread.Name ;
        /// <summary>_LogTextValue</summary>
        protected string _LogTextValue = string.Empty ;
        #endregion
        /// <summary>
        /// Initializes a new instance of the BaseLogEntry class.
        /// </summary>
        public BaseLogEntry(string inPrimaryLogFile) {
            // An empty name means WriteToLog skips the primary log and writes only to the
            // additional logs.
            _PrimaryLogFile= inPrimaryLogFile ;
        }

        /// <summary>
        /// Thread name.
        /// </summary>
        /// <remarks>Framework property.</remarks>
        public virtual string ThreadName {
            // This holds the name of the thread that created the entry, captured when the field
            // was initialised. It may be null if that thread was never named.
            get {
                return _ThreadName ;
            }
        }

        /// <summary>
        /// Optional short proper description of the object
        /// </summary>
        /// <remarks>Interface Required</remarks>
        public virtual string ShortDescription {
            get {
                return string.Empty ;
            }
        }

        /// <summary>
        /// Event date time
        /// </summary>
        /// <remarks>Framework Required (Protected for use by derived classes but need MUST provide public accessor)</remarks>
        public virtual DateTime EntryDateTime {
            // This is the creation time of the entry, not the time it is written. Queued entries
            // keep their original timestamp.
            get {
                return _EntryDateTime ;
            }
        }

        /// <summary>
        /// ID (Should be sequential though collection).
        /// </summary>
        /// <remarks>Framework property preset (Protected until registered with collection then settable).</remarks>
        public virtual int ID {
            get {
                return _ID ;
            }
            set {
                // The ID can be set only while it is still negative. The first non-negative
                // assignment fixes it, and every later set is ignored. Assigning a negative value
                // leaves it settable.
                if ( _ID < 0) {
                    _ID= value ;
                }
            }
        }

        /// <summary>
        /// Enumerated Severity
        /// </summary>
        /// <remarks>Interface Required</remarks>
        public virtual LogEntrySeverity Severity {
            get {
                return LogEntrySeverity.Trace ;
            }
        }

        /// <summary>
        /// Test for entry defined needs to be sent to log
        /// </summary>
        /// <remarks>Framework method</remarks>
        public virtual bool IsMinSeverity(LogEntrySeverity MinSeverity) {
            // Lower enum values count as meeting the threshold. The entry passes when its Severity
            // is at or below MinSeverity.
            return ( Severity <= MinSeverity ) ;
        }

        /// <summary>
        /// Optional long proper description of the object
        /// </summary>
        /// <remarks>
        /// Interface Required
        /// NOTE: Can have newlines in it.
        /// </remarks>
        public virtual string LongDescription {
            get {
                return string.Empty ;
            }
        }

        /// <summary>
        /// Entry name of the object as typed by writer of the Log. 
        /// </summary>
        /// <remarks>Interface Required</remarks>
        public virtual string Name {
            get {
                return string.Empty ;
            }
        }

        /// <summary>
        /// Additional Log File destinations to be written to. (This is required so that some entries can split IO for performance considerations).
        /// </summary>
        /// <remarks>Framework Required</remarks>
        public virtual string[] AdditionalLogFiles {
            get {
                return _AdditionalLogFiles ;
            }
            set {
                _AdditionalLogFiles= value ;
            }
        }

        /// <summary>
        /// This is the primary log to be written to. (This is required so that some entries can split IO for performance considerations).
        /// </summary>
        /// <remarks>Framework Required</remarks>
        public virtual string PrimaryLogFile {
            get {
                return _PrimaryLogFile ;
            }
            set {
                _PrimaryLogFile= value ;
            }
        }

        /// <summary>
        /// Write the log definition to all defined log locations (includes Primary and Any additional locations).
        /// </summary>
        /// <remarks>Framework Required</remarks>
        public virtual void WriteToLog() {
            // The primary name is read once so the same value is used both for the primary write
            // and for excluding it from the additional logs.
            string Primary= PrimaryLogFile ;
            
            // Log Primary
            if ( Primary != string.Empty ) {
                WriteToLogFile(Primary) ;
            }
            // Additional logs
            string[] Others= AdditionalLogFiles ;
            if ( Others != null ) {
                foreach( string Other in Others ) {
                    // Empty names and the primary log are skipped, so the primary never gets the
                    // entry twice. Repeated names within the additional list are not filtered and
                    // each one is written.
                    if ( Other != string.Empty && Other != Primary) {
                        WriteToLogFile(Other) ;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if the log file is forced to flush on write.
        /// </summary>
        public virtual bool ForceFlushOnWrite { 
            get {
                return false ;
            }
        }

        /// <summary>
        /// Write a single log file.
        /// </summary>
        /// <remarks>Called by WriteToLog.</remarks>
        public virtual void WriteToLogFile(string LogFile) {
            // Each entry should only build its line of data once. (To maintain the LogFile effect the called first would be the one in the file)
            if ( _LogTextValue == string.Empty ) {
                // The first call builds the line and caches it in _LogTextValue, so every log file
                // gets identical text. Changes to Name or ShortDescription after the first write
                // are not picked up. Example: "14:03:07:125 [Name] ShortDescription".
                StringBuilder MyBuilder= new StringBuilder() ;
                MyBuilder.Append(_EntryDateTime.ToString("HH:mm:ss:fff ")) ;
                MyBuilder.Append("[") ;
                MyBuilder.Append(Name) ;
                MyBuilder.Append("] ") ;
                MyBuilder.Append(ShortDescription) ;
                _LogTextValue = MyBuilder.ToString() ;
            }
            // Test for Long description present.
            string Long= LongDescription ;

            // Write to log.
            LogFileHelper.WriteLinePlain(LogFile, _LogTextValue, ForceFlushOnWrite) ;

            // Write optional long description
            if ( Long != string.Empty ) {
                // The long description goes out as its own line after the header line, unprefixed.
                // Any newlines it contains are written as they are.
                LogFileHelper.WriteLinePlain(LogFile, Long, ForceFlushOnWrite) ;
            }
        }

        /// <summary>
        /// Called to release the entry and allow it to free anything that it may have held open.
        /// </summary>
        public virtual void Dispose() {
            // Only the additional list is released. The primary name and the cached line are kept.
            _AdditionalLogFiles= null ;
        }
    }
}
