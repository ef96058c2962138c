/*
 * Wraps a log writer built from a file configuration source and writes messages to it under one
 * fixed category. Initialize must succeed before Write logs anything.
 */
using System;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace CalteBex.Logging
{
    internal class SELoggingImpl
    {
        private const string BASE_CATEGORY = "Output";
        private LogWriter m_logWriter;
        private bool m_initialized = false;


        public SELoggingImpl()
        {
        }


        public bool Initialize(FileConfigurationSource configSource)
        {
            try
            {
                if (m_initialized)
                    return true;

                var factory = new LogWriterFactory(configSource);
                m_logWriter = factory.Create();

                m_initialized = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: SELoggingImpl could not be initialized.  " + e.Message);
            }
            // If LogWriterFactory creation threw, this stays false and a later call retries.
            return m_initialized;
        }

        public bool Write(string message, SELoggingPriority priority)
        {
            bool rv = false;

            if (!m_initialized)
                return false;

            try
            {
                // The priority enum is cast to int, e.g. Warning becomes 2, while severity is
                // always Information and the event id 0.
                var logEntry = new LogEntry(message, BASE_CATEGORY, (int)priority, 0, TraceEventType.Information, "", null);

                // The result is true only when the writer's filters accept the entry; an exception
                // also yields false.
                rv = m_logWriter.ShouldLog(logEntry);
                if (rv)
                    m_logWriter.Write(logEntry);
            }
            catch { } // best effort logging

            return rv;

        }
    }
}
