using System;
using System.Collections.Generic;
using System.Diagnostics;
using EnvDTE;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Package = Microsoft.VisualStudio.Shell.Package;
namespace CalteBex.Logging
{
    /// <summary>
    /// Registers this type as the configuration element type, so the logging block can build it
    /// from a custom listener entry in the config file.
    /// </summary>
    [ConfigurationElementTypeAttribute(typeof(DebugTraceListener))]
    public class DebugTraceListener : CustomTraceListener
    {
        OutputWindowPane m_outputWindowPane; // output window
        List<string> m_msgQueue;             // message queue
        string m_windowName = "";
        delegate void InitOutputWindowDelegate();

        /// <summary>
        /// The constructor returns at once; output arriving before the pane exists is queued by
        /// Write and WriteLine.
        /// </summary>
        public DebugTraceListener()
        {
            m_msgQueue = new List<string>();

            // initialize the output window in a separate thread so it doesn't hog the main thread
            var initOutputWindow = new InitOutputWindowDelegate(InitOutputWindow);
            // BeginInvoke runs InitOutputWindow on a thread-pool thread, so the listener and that
            // thread may touch the queue and pane at the same time.
            initOutputWindow.BeginInvoke(null, null);

        }

        /// <summary>
        /// Polls every 100 ms with no limit until the pane exists, then writes every queued message
        /// once, in arrival order.
        /// </summary>
        private void InitOutputWindow()
        {
            // wait for output window init
            while (!EnsureOutputWindow())
                System.Threading.Thread.Sleep(100);

            // flush the message queue to the output window; writers queue under the same lock
            lock (m_msgQueue)
                foreach(string msg in m_msgQueue)
                    m_outputWindowPane.OutputString(msg);
        }

        /// <summary>
        /// Returns true once a pane is cached; later calls skip the DTE lookup.
        /// </summary>
        bool EnsureOutputWindow()
        {
            OutputWindow ow = null;


            // be nice and let the user pick their own output window name
            try
            {
                // An empty name means the windowname attribute has not been read yet; once a name
                // is set, it is kept.
                if (m_windowName == "")
                    m_windowName = Attributes["windowname"] ?? "CalteBex";
            }
            catch
            {
                // Used when reading the windowname attribute throws.
                m_windowName = "CalteBex";
            }

            if (m_outputWindowPane != null)
                return true;

            try
            {
                var dte = (DTE)Package.GetGlobalService(typeof(DTE));
                // Looks up the IDE's output tool window by its window kind.
                Window window = dte.Windows.Item(Constants.vsWindowKindOutput);
                ow = (OutputWindow)window.Object;

                // Item throws ArgumentException when no pane has this name; the handler below then
                // creates it.
                m_outputWindowPane = ow.OutputWindowPanes.Item(m_windowName);
            }
            catch (ArgumentException)
            {
                // Add creates the pane
                if (ow != null)
                    m_outputWindowPane = ow.OutputWindowPanes.Add(m_windowName);
            }
            catch { } // whatever

            // Any other failure, such as DTE not being ready yet, leaves the pane null, so the
            // caller queues or retries.
            return m_outputWindowPane != null;
        }

        /// <summary>
        /// Entries are formatted only when a formatter is configured; other data is written as
        /// ToString().
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            // default the output to the plain message string
            if (data is LogEntry && Formatter != null)
                WriteLine(Formatter.Format(data as LogEntry));
            else
                WriteLine(data.ToString());
        }

        public override void Write(string message)
        {
            try
            {
                // The message goes to the queue until the pane exists and is written out when the
                // queue is flushed.
                if (EnsureOutputWindow())
                    m_outputWindowPane.OutputString(message);
                else
                    lock (m_msgQueue)
                        m_msgQueue.Add(message);
            }
            catch { } // best effort
        }

        public override void WriteLine(string message)
        {
            try
            {
                // ensure output window is init'd
                if (EnsureOutputWindow())
                    m_outputWindowPane.OutputString(message + Environment.NewLine);
                else
                    lock (m_msgQueue)
                        m_msgQueue.Add(message + Environment.NewLine);
            }
            catch { } // best effort
        }
    }
}
