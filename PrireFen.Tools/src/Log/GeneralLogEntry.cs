/*
 * Defines log entries that add a name, short text, long text and severity on top of BaseLogEntry,
 * which receives the target log file name. GeneralLogEntry stores the four values and returns them
 * through overridden read-only properties. The Trace, Info, Error and Warning subclasses only fix
 * the severity. Each subclass also has a form without long text that passes an empty string.
 * ErrorLogEntry is the only one shown that also overrides ForceFlushOnWrite.
 */
using PrireFen.Tools.Log.Interfaces;


namespace PrireFen.Tools.Log
{
    /// <summary> Summary description for TraceLogEntry. </summary>
    public class TraceLogEntry : GeneralLogEntry
    {
        #region Constructors

        /// <summary>
        /// The short form leaves the long description empty. Both Trace constructors pin the
        /// severity to Trace.
        /// </summary>
        public TraceLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort
            ):base(inPrimaryLogFile, inName, inShort, string.Empty, LogEntrySeverity.Trace) {}

        public TraceLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong
            ):base(inPrimaryLogFile, inName, inShort, inLong, LogEntrySeverity.Trace) {}

        #endregion

        #region Methods

        #endregion


        #region Properties

        #endregion
    }

    /// <summary> Summary description for InfoLogEntry. </summary>
    public class InfoLogEntry : GeneralLogEntry
    {
        #region Constructors

        /// <summary>
        /// Info matches the manager's default minimum level to log, so these entries are kept even
        /// before UpdateFromConfig runs.
        /// </summary>
        public InfoLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort
            ):base(inPrimaryLogFile, inName, inShort, string.Empty, LogEntrySeverity.Info) {}

        public InfoLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong
            ):base(inPrimaryLogFile, inName, inShort, inLong, LogEntrySeverity.Info) {}

        #endregion

        #region Methods

        #endregion


        #region Properties

        #endregion
    }

    /// <summary> Summary description for ErrorLogEntry. </summary>
    public class ErrorLogEntry : GeneralLogEntry
    {
        #region Constructors

        /// <summary>
        /// Same two shapes as the other subclasses, differing only in the Error severity passed up.
        /// </summary>
        public ErrorLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort
            ):base(inPrimaryLogFile, inName, inShort, string.Empty, LogEntrySeverity.Error) {}

        public ErrorLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong
            ):base(inPrimaryLogFile, inName, inShort, inLong, LogEntrySeverity.Error) {}

        #endregion

        #region Methods

        #endregion


        #region Properties

        public override bool	ForceFlushOnWrite
        {
            get
            {
                // Returns true for every error entry, whichever constructor built it. The other
                // subclasses here keep BaseLogEntry's value.
                return true;
            }
        }

        #endregion
    }

    /// <summary> Summary description for WarningLogEntry. </summary>
    public class WarningLogEntry : GeneralLogEntry
    {
        #region Constructors

        /// <summary>
        /// Same two shapes as the other subclasses, differing only in the Warning severity passed
        /// up.
        /// </summary>
        public WarningLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort
            ):base(inPrimaryLogFile, inName, inShort, string.Empty, LogEntrySeverity.Warning) {}

        public WarningLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong
            ):base(inPrimaryLogFile, inName, inShort, inLong, LogEntrySeverity.Warning) {}

        #endregion

        #region Methods

        #endregion


        #region Properties

        #endregion
    }

    /// <summary> Summary description for GeneralLogEntry. </summary>
    public class GeneralLogEntry : BaseLogEntry
    {
        #region Private Variables

        /// <summary>
        /// These defaults are always overwritten by the five-argument constructor, which every
        /// constructor reaches. A null argument is therefore stored as null, not as an empty
        /// string.
        /// </summary>
        private string				m_Name				= string.Empty;

        private string				m_Short				= string.Empty;

        private string				m_Long				= string.Empty;

        private LogEntrySeverity	m_Severity			= LogEntrySeverity.Trace;

        #endregion

        #region Constructors

        /// <summary>
        /// Without an explicit severity, a GeneralLogEntry is Trace. Both shorter constructors
        /// chain to the five-argument one.
        /// </summary>
        public GeneralLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort
            ):this(inPrimaryLogFile, inName, inShort, string.Empty, LogEntrySeverity.Trace) {}

        public GeneralLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong
            ):this(inPrimaryLogFile, inName, inShort, inLong, LogEntrySeverity.Trace) {}

        /// <summary>
        /// inPrimaryLogFile goes to BaseLogEntry, for example ConstFiles.SystemLog. The other
        /// values are stored exactly as given, with no checks.
        /// </summary>
        public GeneralLogEntry(
            string					inPrimaryLogFile,
            string					inName,
            string					inShort,
            string					inLong,
            LogEntrySeverity		inSeverity
            ):base(inPrimaryLogFile)
        {
            m_Name						= inName;
            m_Short						= inShort;
            m_Long						= inLong;
            m_Severity					= inSeverity;
        }

        #endregion

        #region Methods

        #endregion

        #region Properties

        public override string LongDescription
        {
            get { return m_Long; }
        }

        public override string Name
        {
            get { return m_Name; }
        }

        public override string ShortDescription
        {
            get { return m_Short; }
        }

        public override LogEntrySeverity	Severity
        {
            get
            {
                return m_Severity;
            }
        }
        #endregion

        /// <summary>
        /// Adds nothing beyond base.Dispose. The log manager calls Dispose when an entry is trimmed
        /// from its history.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose ();
        }
    }
}
