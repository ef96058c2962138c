// Stand-in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration of the Enterprise Library:
// the configuration source is one XML file (see Logging.Configuration.LoggingSettings for its shape).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Reads the whole file at once; a missing or malformed file throws here.
    /// </summary>
    public class FileConfigurationSource
    {
        readonly object m_lock = new object();
        LogWriter m_logWriter;

        public FileConfigurationSource(string configurationFilepath)
        {
            FilePath = Path.GetFullPath(configurationFilepath);
            Document = XDocument.Load(FilePath);
        }

        internal string FilePath { get; }

        internal XDocument Document { get; }

        /// <summary>
        /// One log writer per source, shared by the logging block and the logging exception handler.
        /// </summary>
        internal LogWriter LogWriter
        {
            get
            {
                lock (m_lock)
                {
                    if (m_logWriter == null)
                        m_logWriter = LoggingSettings.CreateLogWriter(this);
                    return m_logWriter;
                }
            }
        }
    }

    /// <summary>
    /// Marks the configuration type of a custom element; the stand-in builds custom listeners from
    /// their type name alone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; }
    }

    /// <summary>
    /// Reading helpers shared by the logging and exception handling blocks; errors throw
    /// ConfigurationErrorsException.
    /// </summary>
    internal static class ConfigXml
    {
        /// <summary>The top-level section of that name.</summary>
        internal static XElement Section(FileConfigurationSource source, string name)
        {
            XElement section = source.Document.Root.Element(name);
            if (section == null)
                throw new ConfigurationErrorsException("No <" + name + "> section in " + source.FilePath);
            return section;
        }

        /// <summary>The add elements of the named child list; none when the list is missing.</summary>
        internal static IEnumerable<XElement> Adds(XElement parent, string list)
        {
            XElement element = parent.Element(list);
            return element == null ? Enumerable.Empty<XElement>() : element.Elements("add");
        }

        internal static string Required(XElement element, string attribute)
        {
            string value = (string)element.Attribute(attribute);
            if (value == null)
                throw new ConfigurationErrorsException("<" + element.Name + "> needs the " + attribute + " attribute");
            return value;
        }

        internal static T Lookup<T>(IDictionary<string, T> items, string name, string what)
        {
            T item;
            if (!items.TryGetValue(name, out item))
                throw new ConfigurationErrorsException("No " + what + " named " + name);
            return item;
        }
    }
}
