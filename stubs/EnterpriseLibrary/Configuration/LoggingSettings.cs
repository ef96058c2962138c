// Stand-in for the configuration of the Enterprise Library logging block (its loggingConfiguration
// section), in a plain form:
//   <loggingConfiguration>
//     <listeners>  <add name type [formatter] [fileName | extra attributes of a custom listener]/>
//     <formatters> <add name template/>            template fields: {message} {timestamp} {priority}
//                                                  {category} {severity}
//     <logFilters> <add name minimumPriority/>     entries below the highest minimum are dropped
//     <categorySources> <add name> <listeners> <add name/> ... </listeners> </add>
//   </loggingConfiguration>
// A FlatFileTraceListener's fileName is relative to the config file's folder; any other type must
// derive from CustomTraceListener and gets its extra attributes in Attributes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    internal static class LoggingSettings
    {
        static readonly string[] s_ownAttributes = { "name", "type", "formatter" };

        internal static LogWriter CreateLogWriter(FileConfigurationSource source)
        {
            XElement config = ConfigXml.Section(source, "loggingConfiguration");
            string folder = Path.GetDirectoryName(source.FilePath);

            var formatters = new Dictionary<string, ILogFormatter>();
            foreach (XElement f in ConfigXml.Adds(config, "formatters"))
                formatters.Add(ConfigXml.Required(f, "name"), new TextFormatter(ConfigXml.Required(f, "template")));

            var listeners = new Dictionary<string, TraceListener>();
            foreach (XElement l in ConfigXml.Adds(config, "listeners"))
                listeners.Add(ConfigXml.Required(l, "name"), CreateListener(l, folder, formatters));

            int minimumPriority = ConfigXml.Adds(config, "logFilters")
                .Select(f => int.Parse(ConfigXml.Required(f, "minimumPriority")))
                .DefaultIfEmpty(int.MinValue).Max();

            var categories = new Dictionary<string, List<TraceListener>>();
            foreach (XElement c in ConfigXml.Adds(config, "categorySources"))
                categories.Add(ConfigXml.Required(c, "name"), ConfigXml.Adds(c, "listeners")
                    .Select(r => ConfigXml.Lookup(listeners, ConfigXml.Required(r, "name"), "listener")).ToList());

            return new LogWriter(minimumPriority, categories);
        }

        static TraceListener CreateListener(XElement element, string folder, IDictionary<string, ILogFormatter> formatters)
        {
            Type type = Type.GetType(ConfigXml.Required(element, "type"), true);
            CustomTraceListener listener;
            if (type == typeof(FlatFileTraceListener))
            {
                listener = new FlatFileTraceListener(Path.Combine(folder, ConfigXml.Required(element, "fileName")));
            }
            else
            {
                // The attributes are in place before the constructor runs: a listener may start a thread
                // there that reads them (TraceListener.Attributes is not safe to fill meanwhile).
                listener = (CustomTraceListener)FormatterServices.GetUninitializedObject(type);
                foreach (XAttribute a in element.Attributes().Where(a => !s_ownAttributes.Contains(a.Name.LocalName)))
                    listener.Attributes[a.Name.LocalName] = a.Value;
                type.GetConstructor(Type.EmptyTypes).Invoke(listener, null);
            }

            listener.Name = ConfigXml.Required(element, "name");
            string formatter = (string)element.Attribute("formatter");
            if (formatter != null)
                listener.Formatter = ConfigXml.Lookup(formatters, formatter, "formatter");
            return listener;
        }
    }
}
