using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using PrireFen.Tools.Config;
using PrireFen.Tools.Log;
using PrireFen.Tools.Log.Interfaces;
using Xunit;

// LogEntryManager, LogFileHelper and ConfigHelper are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tools.Tests
{
    public class LogTests
    {
        internal static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N") + ".log");
        }

        internal static string ReadShared(string path_)
        {
            using (var fs = new FileStream(path_, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
                return reader.ReadToEnd();
        }

        // The log thread has handled an entry once it stands in the history under its ID.
        internal static void WaitLogged(ILogEntry entry_)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (LogEntryManager.Instance[entry_.ID] != entry_)
            {
                Assert.True(DateTime.Now < until, "entry not handled by the log thread");
                Thread.Sleep(10);
            }
        }

        static void SetLevels(string toLog_, string toWrite_)
        {
            ConfigHelper.Config["CONFIG", "LOGMANAGER", "MINSEVERITY"] = toLog_;
            ConfigHelper.Config["CONFIG", "LOGFILE", "MINSEVERITY"] = toWrite_;
            LogEntryManager.UpdateFromConfig();
        }

        [Fact]
        public void T1_EntriesAddedThroughTheManagerAreInTheLogFileAfterFlushAll()
        {
            string path = TempFile(), transactions = TempFile();
            Assert.True(LogFileHelper.OpenOverwrite(LogFileHelper.LogFileType.StandardLogFile, path, ConstFiles.SystemLog, "System", Encoding.UTF8, false, false));
            Assert.True(LogFileHelper.OpenOverwrite(LogFileHelper.LogFileType.PlainTextFile, transactions, ConstFiles.TransactionLog, "Tx", Encoding.UTF8, false, false));
            try
            {
                LogEntryManager.Add(new AuditUserActionLogEntry("T1.Audit", AuditUserActionLogEntry.AuditActionFVPairs("Id", 7, "Ccy", "EUR")));
                LogEntryManager.Add(new ExceptionLogEntry(ConstFiles.SystemLog, "T1.Exception", new InvalidOperationException("boom"), "extra info"));
                LogEntryManager.Add(new ErrorLogEntry(ConstFiles.SystemLog, "T1.Error", "error text", "error detail"));
                LogEntryManager.Add(new WarningLogEntry(ConstFiles.SystemLog, "T1.Warning", "warning text"));
                LogEntryManager.Add(new TraceLogEntry(ConstFiles.SystemLog, "T1.Trace", "trace text"));
                var last = new InfoLogEntry(ConstFiles.SystemLog, "T1.Info", "info text", "");
                LogEntryManager.Add(last);
                WaitLogged(last);
                LogFileHelper.FlushAll();

                string log = ReadShared(path);
                Assert.Contains("<<< -System OPENING- >>>", log);
                Assert.Contains("[T1.Audit" + new string(' ', 32) + "] [Id=7] [Ccy=EUR] ", log);
                Assert.Contains("[T1.Exception] ", log);
                Assert.Contains("System.InvalidOperationException: boom", log);
                Assert.Contains("extra info", log);
                Assert.Contains("[T1.Error] error text" + Environment.NewLine + "error detail", log);
                Assert.Contains("[T1.Warning] warning text", log);
                Assert.Contains("[T1.Info] info text", log);
                // Trace is below the level to log (Info until UpdateFromConfig says otherwise).
                Assert.DoesNotContain("trace text", log);
                // Audit entries also go to the transaction log.
                Assert.Contains("[Id=7] [Ccy=EUR]", ReadShared(transactions));
            }
            finally
            {
                LogFileHelper.CloseLog(ConstFiles.SystemLog);
                LogFileHelper.CloseLog(ConstFiles.TransactionLog);
            }
        }

        [Fact]
        public void LogFilesAreKeyedFlushedOnRequestAndClosedWithABanner()
        {
            string path = TempFile();
            File.WriteAllText(path, "before" + Environment.NewLine);

            // Append keeps what the file held; a plain text file gets values as they are.
            Assert.True(LogFileHelper.OpenAppend(LogFileHelper.LogFileType.PlainTextFile, path, "t1-plain", "Plain", Encoding.ASCII, false, false));
            // The first open under a key wins.
            Assert.True(LogFileHelper.OpenOverwrite(LogFileHelper.LogFileType.PlainTextFile, TempFile(), "t1-plain", "Other", Encoding.ASCII, false, false));
            LogFileHelper.WriteLine("t1-plain", "line one");
            Assert.Equal("before" + Environment.NewLine, ReadShared(path));
            LogFileHelper.FlushAll();
            Assert.Equal("before" + Environment.NewLine + "line one" + Environment.NewLine, ReadShared(path));
            LogFileHelper.CloseLog("t1-plain");
            Assert.False(LogFileHelper.IsOpen("t1-plain"));
            // Writing to a key that is not open is dropped.
            LogFileHelper.WriteLine("t1-plain", "dropped");

            // Overwrite truncates; a standard file gets a time and thread prefix and both banners.
            Assert.True(LogFileHelper.OpenOverwrite(LogFileHelper.LogFileType.StandardLogFile, path, "t1-std", "Std", Encoding.ASCII, false, false));
            LogFileHelper.WriteLine("t1-std", "line two");
            LogFileHelper.CloseLog("t1-std");
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            Assert.Matches(@"^\d\d:\d\d:\d\d:\d\d\d \[.*\]<<< -Std OPENING- >>>$", lines[0]);
            Assert.EndsWith("]line two", lines[1]);
            Assert.EndsWith("]<<< -Std CLOSING- >>>", lines[2]);

            // A file that cannot be opened is reported and not registered.
            Assert.False(LogFileHelper.OpenAppend(LogFileHelper.LogFileType.PlainTextFile, Path.Combine(TempFile(), "no-dir", "x.log"), "t1-bad", "Bad", Encoding.ASCII, false, false));
            Assert.False(LogFileHelper.IsOpen("t1-bad"));
        }

        [Fact]
        public void T2_HistoryEnumeratesNewestFirstAndIndexesByID()
        {
            ILogEntryManager manager = LogEntryManager.Instance;
            int raised = 0;
            EventHandler onNew = (s, e) => { Assert.Same(manager, s); Interlocked.Increment(ref raised); };
            manager.NewLogEntry += onNew;
            try
            {
                var error = new ErrorLogEntry("", "T2", "first");
                var info = new InfoLogEntry("", "T2", "second");
                var trace = new TraceLogEntry("", "T2", "below the level to log");
                var warning = new WarningLogEntry("", "T2", "third");
                foreach (ILogEntry entry in new ILogEntry[] { error, info, trace, warning })
                    manager.AddLogEntry(entry);
                WaitLogged(warning);

                var seen = new List<object>();
                IEnumerator it = manager.GetEnumerator();
                while (seen.Count < 3 && it.MoveNext())
                    seen.Add(it.Current);
                Assert.Equal(new object[] { warning, info, error }, seen);

                Assert.True(error.ID < info.ID && info.ID < warning.ID);
                Assert.Same(info, LogEntryManager.Instance[info.ID]);
                Assert.Equal(-1, trace.ID);
                Assert.Equal(3, raised);
            }
            finally
            {
                manager.NewLogEntry -= onNew;
            }
        }

        [Fact]
        public void LoweringMaxHistoryDropsAndDisposesTheOldestEntries()
        {
            LogEntryManager manager = LogEntryManager.Instance;
            int max = manager.MaxHistory;
            var oldest = new InfoLogEntry("", "T2", "a") { AdditionalLogFiles = new[] { "x" } };
            var middle = new InfoLogEntry("", "T2", "b");
            var newest = new InfoLogEntry("", "T2", "c");
            LogEntryManager.Add(oldest);
            LogEntryManager.Add(middle);
            LogEntryManager.Add(newest);
            WaitLogged(newest);
            try
            {
                manager.MaxHistory = 2;
                Assert.Equal(2, manager.Count);
                Assert.Null(manager[oldest.ID]);
                Assert.Null(oldest.AdditionalLogFiles);
                Assert.Same(middle, manager[middle.ID]);
                IEnumerator it = manager.GetEnumerator();
                Assert.True(it.MoveNext());
                Assert.Same(newest, it.Current);
            }
            finally
            {
                manager.MaxHistory = max;
            }
        }

        [Fact]
        public void T3_LevelsComeFromConfig()
        {
            string path = TempFile();
            Assert.True(LogFileHelper.OpenOverwrite(LogFileHelper.LogFileType.PlainTextFile, path, ConstFiles.SystemLog, "System", Encoding.UTF8, false, true));
            try
            {
                // Warnings and worse are kept, only errors and worse are written.
                SetLevels("Warning", "Error");
                var info = new InfoLogEntry(ConstFiles.SystemLog, "T3", "info kept out");
                var warning = new WarningLogEntry(ConstFiles.SystemLog, "T3", "warning kept, not written");
                var error = new ErrorLogEntry(ConstFiles.SystemLog, "T3", "error kept and written");
                LogEntryManager.Add(info);
                LogEntryManager.Add(warning);
                LogEntryManager.Add(error);
                WaitLogged(error);
                Assert.Same(warning, LogEntryManager.Instance[warning.ID]);
                Assert.Equal(-1, info.ID);
                string log = ReadShared(path);
                Assert.Contains("error kept and written", log);
                Assert.DoesNotContain("warning kept", log);

                // An unknown severity name leaves the level as it was.
                SetLevels("Loud", "Trace");
                var trace = new TraceLogEntry(ConstFiles.SystemLog, "T3", "trace");
                var warning2 = new WarningLogEntry(ConstFiles.SystemLog, "T3", "second warning written");
                LogEntryManager.Add(trace);
                LogEntryManager.Add(warning2);
                WaitLogged(warning2);
                Assert.Equal(-1, trace.ID);
                Assert.Contains("second warning written", ReadShared(path));
            }
            finally
            {
                SetLevels("Info", "Trace");
                LogFileHelper.CloseLog(ConstFiles.SystemLog);
            }
        }
    }
}
