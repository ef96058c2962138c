// Stand-in for the log entry, log writer and text formatter of the Enterprise Library logging block.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry(object message, string category, int priority, int eventId,
            TraceEventType severity, string title, IDictionary<string, object> properties)
        {
            Message = message == null ? "" : message.ToString();
            Categories = new List<string> { category };
            Priority = priority;
            EventId = eventId;
            Severity = severity;
            Title = title;
            ExtendedProperties = properties ?? new Dictionary<string, object>();
            TimeStamp = DateTime.UtcNow;
        }

        public string Message { get; set; }
        public ICollection<string> Categories { get; set; }
        public int Priority { get; set; }
        public int EventId { get; set; }
        public TraceEventType Severity { get; set; }
        public string Title { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    /// <summary>
    /// Fills {message}, {timestamp}, {priority}, {category} and {severity} in the template.
    /// </summary>
    public class TextFormatter : ILogFormatter
    {
        readonly string m_template;

        public TextFormatter(string template)
        {
            m_template = template;
        }

        public string Format(LogEntry log)
        {
            return new StringBuilder(m_template)
                .Replace("{message}", log.Message)
                .Replace("{timestamp}", log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"))
                .Replace("{priority}", log.Priority.ToString())
                .Replace("{category}", string.Join(", ", log.Categories))
                .Replace("{severity}", log.Severity.ToString())
                .ToString();
        }
    }

    /// <summary>
    /// Sends entries that pass the priority filter to the listeners of their categories.
    /// </summary>
    public class LogWriter
    {
        readonly int m_minimumPriority;
        readonly IDictionary<string, List<TraceListener>> m_categories;

        internal LogWriter(int minimumPriority, IDictionary<string, List<TraceListener>> categories)
        {
            m_minimumPriority = minimumPriority;
            m_categories = categories;
        }

        public bool ShouldLog(LogEntry log)
        {
            // This stub checks only a minimum priority, while the Enterprise Library's filters
            // also check a maximum priority, categories and whether logging is enabled.
            return log.Priority >= m_minimumPriority;
        }

        public void Write(LogEntry log)
        {
            if (!ShouldLog(log))
                return;

            var done = new HashSet<TraceListener>();
            foreach (string category in log.Categories)
            {
                List<TraceListener> listeners;
                // An unknown category is skipped and a listener's exception reaches the caller
                // here, whereas the Enterprise Library sends these to its unprocessed-category and
                // logging-errors special sources.
                if (!m_categories.TryGetValue(category, out listeners))
                    continue;
                foreach (TraceListener listener in listeners)
                {
                    if (!done.Add(listener))
                        continue;
                    lock (listener)
                    {
                        listener.TraceData(new TraceEventCache(), "", log.Severity, log.EventId, log);
                        listener.Flush();
                    }
                }
            }
        }
    }

    public class LogWriterFactory
    {
        readonly FileConfigurationSource m_configSource;

        public LogWriterFactory(FileConfigurationSource configSource)
        {
            m_configSource = configSource;
        }

        /// <summary>
        /// Throws when the loggingConfiguration section is missing or wrong.
        /// </summary>
        public LogWriter Create()
        {
            return m_configSource.LogWriter;
        }
    }
}
