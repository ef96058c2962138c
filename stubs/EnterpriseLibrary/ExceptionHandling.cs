// Stand-in for the Enterprise Library exception handling block and its logging handler. Plain form
// of its section; every policy applies to all exceptions:
//   <exceptionHandling>
//     <exceptionPolicies>
//       <add name postHandlingAction="None|NotifyRethrow|ThrowNewException">
//         <exceptionHandlers> <add name logCategory priority/> ... </exceptionHandlers>
//       </add>
//     </exceptionPolicies>
//   </exceptionHandling>
// Each handler logs the exception through the source's log writer.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public enum PostHandlingAction
    {
        None,
        NotifyRethrow,
        ThrowNewException,
    }

    public class ExceptionPolicyFactory
    {
        readonly FileConfigurationSource m_configSource;
        readonly XElement m_section;

        /// <summary>
        /// Throws when the source has no exceptionHandling section.
        /// </summary>
        public ExceptionPolicyFactory(FileConfigurationSource configSource)
        {
            m_configSource = configSource;
            m_section = ConfigXml.Section(configSource, "exceptionHandling");
        }

        /// <summary>
        /// Throws when no policy has that name or its entry is wrong.
        /// </summary>
        public ExceptionPolicyImpl Create(string name)
        {
            XElement policy = ConfigXml.Adds(m_section, "exceptionPolicies")
                .FirstOrDefault(p => (string)p.Attribute("name") == name);
            if (policy == null)
                throw new ConfigurationErrorsException("No exception policy named " + name);

            var action = (PostHandlingAction)Enum.Parse(typeof(PostHandlingAction), ConfigXml.Required(policy, "postHandlingAction"));
            var handlers = ConfigXml.Adds(policy, "exceptionHandlers")
                .Select(h => new LoggingExceptionHandler(ConfigXml.Required(h, "logCategory"), int.Parse(ConfigXml.Required(h, "priority"))))
                .ToList();
            return new ExceptionPolicyImpl(name, action, handlers, m_configSource.LogWriter);
        }
    }

    public class ExceptionPolicyImpl
    {
        readonly string m_name;
        readonly PostHandlingAction m_action;
        readonly List<LoggingExceptionHandler> m_handlers;
        readonly LogWriter m_logWriter;

        internal ExceptionPolicyImpl(string name, PostHandlingAction action, List<LoggingExceptionHandler> handlers, LogWriter logWriter)
        {
            m_name = name;
            m_action = action;
            m_handlers = handlers;
            m_logWriter = logWriter;
        }

        /// <summary>
        /// Runs the handlers; true when the caller should rethrow (any action but None).
        /// </summary>
        public bool HandleException(Exception exceptionToHandle)
        {
            foreach (LoggingExceptionHandler handler in m_handlers)
                handler.HandleException(exceptionToHandle, m_name, m_logWriter);
            return m_action != PostHandlingAction.None;
        }
    }

    /// <summary>
    /// Writes the exception (type, message, stack) as an Error entry of its category.
    /// </summary>
    internal class LoggingExceptionHandler
    {
        readonly string m_category;
        readonly int m_priority;

        internal LoggingExceptionHandler(string category, int priority)
        {
            m_category = category;
            m_priority = priority;
        }

        internal void HandleException(Exception exception, string policyName, LogWriter logWriter)
        {
            logWriter.Write(new LogEntry(exception.ToString(), m_category, m_priority, 0, TraceEventType.Error, policyName, null));
        }
    }
}
