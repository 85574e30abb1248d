using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
    [Guid("ECF40CC5-41A7-35BF-A12B-39486E222206")]
    [ComVisible(true)]
    public class Logging : IBwLogging
    {
        #region BwTrace
        static BWConfig lgCnfg;
        // One thread at a time rotates, writes and prunes the shared trace file.
        static object traceLock = new object();
        /// <summary>
        /// Loads the shared configuration once per process, the first time anything traces.
        /// BWConfig's constructor traces first, so this load comes before any caller changes a
        /// setting.
        /// </summary>
        static Logging()
        {
            lgCnfg = new BWConfig();
            lgCnfg.Load();
        }
        public Logging()
        {
        }

        /// <summary>
        /// COM entry point that forwards to the static Trace.
        /// </summary>
        public void BwTrace(string cls, string function, string message, CtiTraceLevel level)
        {
            Trace(cls, function, message, level);
        }
        #endregion

        /// <summary>
        /// A trace with no level is logged at high, so it shows only when TraceLevel admits high.
        /// </summary>
        public static void Trace(string cls, string function, string message)
        {
            Trace(cls, function, message, CtiTraceLevel.high);
        }
        
        /// <summary>
        /// Tracing Logic
        /// </summary>
        /// <param name="cls">Class Name</param>
        /// <param name="function">Function Name</param>
        /// <param name="message">Message you want logged</param>
        /// <param name="level">Trace can be set to low, medium or high(this is the hierarchy skip levels that low>medium>high)</param>
        public static void Trace(string cls, string function, string message, CtiTraceLevel level)
        {
            // Tracing must never throw to the caller, so any failure, including file I/O, is
            // swallowed here.
            try
            {
                // A level is written only when its numeric value is no greater than the configured
                // TraceLevel.
                if (lgCnfg.TracingEnabled && (int)level <= lgCnfg.TraceLevel)
                {
                    StringBuilder sb = new StringBuilder();
                    StringBuilder sbID = new StringBuilder();
                    string lead = string.Empty;
                    try
                    {
                        // Process and thread details are optional; if they fail, the line is still
                        // written without them.
                        Process curProcess = Process.GetCurrentProcess();
                        StackTrace stackTrace = new StackTrace(Thread.CurrentThread, false);
                        // Indents each line by stack depth, so nested calls appear further to the
                        // right.
                        lead = "".PadLeft((stackTrace.FrameCount + 1), ' ');
                        sbID.Append(lead);
                        sbID.Append(" ");
                        sbID.Append(curProcess.ProcessName);
                        sbID.Append(" PID: ");
                        sbID.Append(curProcess.Id);
                        sbID.Append(" TID: ");
                        sbID.Append(Thread.CurrentThread.ManagedThreadId);
                    }
                    catch { }
                    sb.Append(lead);
                    sb.Append(DateTime.Now.ToString());
                    sb.Append(sbID.ToString());
                    sb.Append(" ");
                    sb.Append(cls);
                    sb.Append(".");
                    sb.Append(function);
                    sb.Append(" - ");
                    sb.Append(message);
                    // All trace files go in a CTITraceLogs folder under TraceDir.
                    lock (traceLock)
                    {
                        logTrace(lgCnfg.TraceDir + "\\CTITraceLogs", sb.ToString(), lgCnfg.TraceFileLimit);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// fileName is a directory here, and the file name is appended below. The order is: rotate
        /// the old file, append the line, then prune.
        /// </summary>
        private static void logTrace(String fileName, string msg, int limit)
        {
            string logDir = fileName;
            // Adds a trailing backslash so that joining the file name gives "dir\CTITrace.log".
            if (logDir.Length > 0 && logDir[logDir.Length - 1] != '\\')
            {
                logDir = logDir + "\\";
            }
            fileName = logDir + "CTITrace.log";
            if (logDir != "")
            {
                if (Directory.Exists(logDir) == false)
                {
                    Directory.CreateDirectory(logDir);
                }
            }
            FileInfo f = new FileInfo(fileName);
            string backupName;
            if (f.Exists)
            {
                // Once the live file is over TraceFileMaxSize, it is renamed with a millisecond
                // timestamp (for example 250101_093015.123_CTITrace.log). The StreamWriter below
                // then starts a new CTITrace.log.
                if(f.Length > lgCnfg.TraceFileMaxSize)
                {
                    backupName = logDir + DateTime.Now.ToString("ddMMyy_HHmmss.fff") + "_CTITrace.log";
                    f.MoveTo(backupName);
                }       
            }
            // Opens in append mode and creates the file if it is missing. The file is reopened and
            // closed on every line.
            StreamWriter logfile = new StreamWriter(fileName, true);
            logfile.WriteLine(msg);
            logfile.Close();
            clearTracelogs(logDir, limit);
        }

        /// <summary>
        /// Keeps the save newest files in LogDir and deletes the rest. Every file in the folder
        /// counts, including the live CTITrace.log and any unrelated files. With save = 0, every
        /// file is deleted.
        /// </summary>
        public static void clearTracelogs(string LogDir, int save)
        {
            DirectoryInfo log_folder = new DirectoryInfo(LogDir);
            FileInfo[] fileInfos = log_folder.GetFiles();
            if (fileInfos.Length > save)
            {
                IComparer myComparer = new CompareFileByDate();
                // Newest first after this sort, so the indexes from save onward are the oldest
                // files.
                Array.Sort(fileInfos, myComparer);
                for (int i = save; i < fileInfos.Length; i++)
                {
                    fileInfos[i].Delete();
                }
            }
        }

        /// <summary>
        /// If error message is from an exception then this is the method to use this will write to the windows event log
        /// </summary>
        public static void LogError(string message, Exception ex)
        {
            LogEvent(message, ex, EventLogEntryType.Error);
        }

        public void BwError(String message)
        {
            LogEvent(message, null, EventLogEntryType.Error);
        }

        /// <summary>
        /// If error message is without an exception then this is the method to use this will write to the windows event log
        /// </summary>
        public static void LogError(string message)
        {
            LogEvent(message, null, EventLogEntryType.Error);
        }

        /// <summary>
        /// Common Logging function if don't want to write message as error then you use this method
        /// </summary>
        public static void LogEvent(string message, EventLogEntryType et)
        {
            LogEvent(message, null, et);
        }

        /// <summary>
        /// Common Function to write message to the event log this pulls the different exceptions to write message right
        /// </summary>
        public static void LogEvent(string message, Exception ex, EventLogEntryType et)
        {
            try
            {
                string src = "CTIDesktop";
                StringBuilder s = new StringBuilder(message);
                // Adds one line per exception in the InnerException chain, outermost first.
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    s.AppendLine(string.Format("[{0}] {1}: {2}", e.Source, e.GetType(), e.Message));
                }
                if (ex != null)
                {
                    // Only the outermost exception's stack trace is appended.
                    s.Append(ex.StackTrace);
                }
                // Creating an event source needs administrative rights; without them this throws
                // into the catch below.
                if (!EventLog.SourceExists(src))
                {
                    EventLog.CreateEventSource(src, "Telephony");
                }
                EventLog.WriteEntry(src, s.ToString(), et);
                // Each event is also copied to the trace file at high level.
                Trace("Logging", "LogEvent", et.ToString() + ": " + s.ToString());
            }
            catch (Exception exc)
            {
                Trace("Logging", "LogEvent", message + " - " + exc.Message);
            }
        }
    }
}
