/*
 * Checks Logging against a temporary trace folder. It covers whether a line is written under
 * TracingEnabled and TraceLevel, rotation of CTITrace.log past TraceFileMaxSize, pruning of
 * rotated files to TraceFileLimit, lines traced from many threads, and LogError output to the
 * Telephony event log. Each test changes settings on a BWConfig instance without saving them and
 * relies on Logging seeing them. Dispose reloads the stored settings and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PRIRORIO.DS.NetworkSolutions.CTI.Tests
{
    public class LoggingTests : IDisposable
    {
        BWConfig config = new BWConfig();
        /// <summary>
        /// A new folder name for each test instance, so files left by one test never count in
        /// another.
        /// </summary>
        string traceDir = Path.Combine(Path.GetTempPath(), "cti-trace-" + Guid.NewGuid().ToString("N"));
        string logDir;

        public LoggingTests()
        {
            config.Load();
            config.TraceDir = traceDir;
            config.TracingEnabled = true;
            // Every level is admitted by default, and the first test lowers it.
            config.TraceLevel = (int)CtiTraceLevel.high;
            // Logging writes its files in this subfolder of TraceDir.
            logDir = Path.Combine(traceDir, "CTITraceLogs");
        }

        public void Dispose()
        {
            config.Load();
            // The folder exists only if some trace was written.
            if (Directory.Exists(traceDir))
                Directory.Delete(traceDir, true);
        }

        string TraceText()
        {
            string file = Path.Combine(logDir, "CTITrace.log");
            // A missing file reads as empty, so DoesNotContain passes when nothing was written.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void ALineIsWrittenOnlyWhenEnabledAndItsLevelIsAdmitted()
        {
            // With TraceLevel low (0), Error (-1) and low (0) are written but high (2) is not. The
            // untagged line is also left out, so the default level of Trace is above low.
            config.TraceLevel = (int)CtiTraceLevel.low;
            Logging.Trace("T", "F", "error-line", CtiTraceLevel.Error);
            Logging.Trace("T", "F", "low-line", CtiTraceLevel.low);
            Logging.Trace("T", "F", "high-line", CtiTraceLevel.high);
            Logging.Trace("T", "F", "untagged-line");
            config.TraceLevel = (int)CtiTraceLevel.high;
            ((IBwLogging)new Logging()).BwTrace("T", "F", "com-line", CtiTraceLevel.high);
            config.TracingEnabled = false;
            // With tracing off, even Error lines are dropped.
            Logging.Trace("T", "F", "disabled-line", CtiTraceLevel.Error);

            string text = TraceText();
            // A written line holds class.function followed by " - " and the message.
            Assert.Contains("T.F - error-line", text);
            Assert.Contains("low-line", text);
            Assert.Contains("com-line", text);
            Assert.DoesNotContain("high-line", text);
            Assert.DoesNotContain("untagged-line", text);
            Assert.DoesNotContain("disabled-line", text);
        }

        [Fact]
        public void TheFileIsRotatedPastItsMaximumSize()
        {
            // A 10-byte limit is passed by the first line alone. The second trace therefore moves
            // "first" into a backup whose name ends in _CTITrace.log and starts a new
            // CTITrace.log.
            config.TraceFileMaxSize = 10;
            Logging.Trace("T", "F", "first");
            Logging.Trace("T", "F", "second");
            string[] files = Directory.GetFiles(logDir);
            Assert.Equal(2, files.Length);
            string backup = Array.Find(files, f => !f.EndsWith(Path.DirectorySeparatorChar + "CTITrace.log"));
            Assert.EndsWith("_CTITrace.log", backup);
            Assert.Contains("first", File.ReadAllText(backup));
            Assert.DoesNotContain("first", TraceText());
        }

        [Fact]
        public void OnlyTheNewestFilesUpToTheLimitStay()
        {
            // Three rotated files are aged 1, 2 and 3 hours. With a limit of 2, only CTITrace.log
            // and the newest old file remain, so the current file counts toward the limit.
            config.TraceFileLimit = 2;
            Directory.CreateDirectory(logDir);
            for (int hours = 1; hours <= 3; hours++)
            {
                string old = Path.Combine(logDir, "old" + hours + "_CTITrace.log");
                File.WriteAllText(old, "old");
                File.SetLastWriteTime(old, DateTime.Now.AddHours(-hours));
            }
            Logging.Trace("T", "F", "line");
            string[] names = Array.ConvertAll(Directory.GetFiles(logDir), Path.GetFileName);
            Array.Sort(names);
            Assert.Equal(new[] { "CTITrace.log", "old1_CTITrace.log" }, names);
        }

        [Fact]
        public void LinesTracedFromManyThreadsAtOnceAreAllWritten()
        {
            // 1000 lines are traced on up to 8 threads. Each line must appear whole and end in a
            // newline, so no line may be lost or interleaved.
            System.Threading.Tasks.Parallel.For(0, 1000, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 8 },
                i => Logging.Trace("T", "F", "parallel-" + i));
            string text = TraceText();
            for (int i = 0; i < 1000; i++)
                Assert.Contains("parallel-" + i + Environment.NewLine, text);
        }

        [Fact]
        public void AnErrorGoesToTheEventLogWithItsExceptionChainAndToTheTrace()
        {
            string marker = "failure-" + Guid.NewGuid().ToString("N");
            // Both exception texts must appear in the entry, so the inner exception chain is
            // written too.
            Logging.LogError(marker, new ApplicationException("outer", new InvalidOperationException("inner cause")));
            ((IBwLogging)new Logging()).BwError(marker + "-com");

            EventLogEntry found = null, com = null;
            // The Guid marker picks out this run's entries. "-com" is tested first because the
            // plain marker is a prefix of it.
            foreach (EventLogEntry e in new EventLog("Telephony").Entries)
            {
                if (e.Message.StartsWith(marker + "-com")) com = e;
                else if (e.Message.StartsWith(marker)) found = e;
            }
            Assert.NotNull(found);
            Assert.Equal("CTIDesktop", found.Source);
            Assert.Equal(EventLogEntryType.Error, found.EntryType);
            Assert.Contains("System.ApplicationException: outer", found.Message);
            Assert.Contains("System.InvalidOperationException: inner cause", found.Message);
            Assert.NotNull(com);
            // Errors are also traced, with "Error: " before the message.
            Assert.Contains("Error: " + marker, TraceText());
        }
    }
}
