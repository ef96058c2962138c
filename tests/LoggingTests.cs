/*
 * Checks SELogging and DebugTraceListener against the logging configuration in the test's base
 * directory. Each outcome is judged by return values and by the text of the log file there. The
 * constructor initializes logging before every test. Written messages carry random GUID markers,
 * so entries left in the same log by earlier tests or runs cannot satisfy an assertion. Reflection
 * reaches two non-public members: a fresh SELoggingImpl that was never initialized, and the
 * listener's private message queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CalteBex.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>
    /// SELogging with the shipped CalteBex.Logging.dll.config in bin/; its log file is bin/CalteBex.log.
    /// </summary>
    public class LoggingTests
    {
        /// <summary>
        /// Bin is both the folder passed to Initialize and the folder Log reads CalteBex.log from.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public LoggingTests()
        {
            // xUnit builds a new LoggingTests for each test, so Initialize runs once per test and
            // must succeed every time.
            Assert.True(SELogging.Initialize(Bin));
        }

        static string Log()
        {
            string file = Path.Combine(Bin, "CalteBex.log");
            // A missing log reads as empty, so the checks fail as assertions instead of throwing.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void WriteBelowThePriorityFilterIsDropped()
        {
            string debug = Guid.NewGuid().ToString(), info = Guid.NewGuid().ToString();
            // Debug falls below the configured filter, so Write returns false and nothing reaches
            // the log, while Information returns true.
            Assert.False(SELogging.Write(debug, SELoggingPriority.Debug));
            Assert.True(SELogging.Write(info, SELoggingPriority.Information));
            Assert.DoesNotContain(debug, Log());
            Assert.Contains("Information [Output] priority 1: " + info, Log());
        }

        [Theory]
        [InlineData(SEExceptionPolicy.ExpectedException, true)]
        [InlineData(SEExceptionPolicy.UnexpectedException, false)]
        public void HandleExceptionLogsAndAnswersByPolicy(SEExceptionPolicy policy, bool handled)
        {
            string marker = Guid.NewGuid().ToString();
            Assert.Equal(handled, SELogging.HandleException(policy, new InvalidOperationException(marker)));
            Assert.Contains("Error [Output]", Log());
            Assert.Contains("System.InvalidOperationException: " + marker, Log());
        }

        [Fact]
        public void InitializeFailsWithoutConfigFile()
        {
            Assert.False(SELogging.Initialize(Path.Combine(Bin, "no-such-folder")));
        }

        [Fact]
        public void WriteFailsBeforeInitialize()
        {
            Type impl = typeof(SELogging).Assembly.GetType("CalteBex.Logging.SELoggingImpl");
            object fresh = Activator.CreateInstance(impl, true);
            // The true argument allows the non-public constructor; this instance skipped
            // Initialize, so even a Critical write must return false.
            Assert.False((bool)impl.GetMethod("Write").Invoke(fresh, new object[] { "x", SELoggingPriority.Critical }));
        }

        [Fact]
        public void DebugTraceListenerQueuesWhileThereIsNoDte()
        {
            // no host: the global services are those of no IDE while the listener writes
            FieldInfo global = typeof(Microsoft.VisualStudio.Shell.Package).GetField("s_globalProvider", BindingFlags.NonPublic | BindingFlags.Static);
            object host = global.GetValue(null);
            // Cleared so the listener finds no IDE while it writes; the finally block puts the
            // host back for later tests.
            global.SetValue(null, null);
            var listener = new DebugTraceListener { Formatter = new TextFormatter("<{message}>") };
            try
            {
                listener.Write("a");
                listener.TraceData(null, "", TraceEventType.Information, 0, new LogEntry("b", "Output", 1, 0, TraceEventType.Information, "", null));
                listener.TraceData(null, "", TraceEventType.Information, 0, 42);
            }
            finally
            {
                global.SetValue(null, host);
            }

            var queue = (List<string>)typeof(DebugTraceListener)
                .GetField("m_msgQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(listener);
            // A plain string is queued as given, the LogEntry goes through the formatter, and any
            // other object as its text; the last two end with a newline.
            Assert.Equal(new[] { "a", "<b>" + Environment.NewLine, "42" + Environment.NewLine }, queue);
        }
    }
}
