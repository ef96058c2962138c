// Stand-in for the trace listeners of the Enterprise Library logging block: the base of custom
// listeners and the flat file listener.
using System.Diagnostics;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// Attributes (from TraceListener) holds the extra attributes of the listener's config entry, set
    /// before the derived listener's constructor runs.
    /// </summary>
    public abstract class CustomTraceListener : TraceListener
    {
        [System.ThreadStatic]
        internal static System.Collections.Generic.Dictionary<string, string> ConstructionAttributes;

        protected CustomTraceListener()
        {
            if (ConstructionAttributes != null)
                foreach (var attribute in ConstructionAttributes)
                    Attributes[attribute.Key] = attribute.Value;
        }

        public ILogFormatter Formatter { get; set; }
    }

    /// <summary>
    /// Appends each entry, formatted when a formatter is set, to a text file.
    /// </summary>
    public class FlatFileTraceListener : CustomTraceListener
    {
        readonly string m_fileName;

        public FlatFileTraceListener(string fileName)
        {
            m_fileName = fileName;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (data is LogEntry && Formatter != null)
                WriteLine(Formatter.Format((LogEntry)data));
            else
                WriteLine(data.ToString());
        }

        public override void Write(string message)
        {
            File.AppendAllText(m_fileName, message);
        }

        public override void WriteLine(string message)
        {
            Write(message + System.Environment.NewLine);
        }
    }
}
