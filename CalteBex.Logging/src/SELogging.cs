using System;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.IO;
using System.Reflection;

namespace CalteBex.Logging
{
    /// <summary>
    /// The numeric value is passed as the log entry priority, so priority filters in the config
    /// compare against 0 to 4.
    /// </summary>
    public enum SELoggingPriority
    {
        Debug       = 0,
        Information = 1,
        Warning     = 2,
        Failure     = 3,
        Critical    = 4,
    }

    /// <summary>
    /// Each name is used as the exception policy name in the configuration, so renaming a value
    /// needs a matching config change.
    /// </summary>
    public enum SEExceptionPolicy
    {
        ExpectedException   = 0,
        UnexpectedException = 1,
    }

    public class SELogging
    {
        // singletons
        static SELoggingImpl m_loggingInstance = new SELoggingImpl();
        static SEExceptionHandlingImpl m_exceptionHandlerInstance = new SEExceptionHandlingImpl();

        private SELogging()
        {
        }

        /// <summary>
        /// One time initialization of CalteBex Logging.
        /// Must be called before Write().
        /// </summary>
        /// <param name="rootFolder">Root folder of configuration files.</param>
        /// <returns>true for success; false for failure</returns>
        public static bool Initialize(string rootFolder)
        {
            bool rv = false;

            /* Configure using the config file */
            try
            {
                // build the config file name
                string configFile = Assembly.GetExecutingAssembly().Location;
                // Only the file name of the executing assembly is kept; the config is looked up in
                // rootFolder, not next to the assembly.
                configFile = Path.GetFileName(configFile);
                // For example, CalteBex.Logging.dll becomes CalteBex.Logging.dll.config.
                configFile += ".config";
                configFile = Path.Combine(rootFolder, configFile);

                // initialize with the config file
                var configSource = new FileConfigurationSource(configFile);

                // Both parts read one source; the result is true only if both succeed.
                rv = m_loggingInstance.Initialize(configSource);
                // The exception handler is still initialized when logging fails; only the result
                // reflects that failure.
                rv &= m_exceptionHandlerInstance.Initialize(configSource);

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: SELogging could not be initialized.  " + e.Message);
            }

            // False also covers a bad path or a missing rootFolder; the reason goes only to Trace.
            return rv;

        }

        /// <summary>
        /// Logs the string.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="priority">The priority.</param>
        /// <returns></returns>
        public static bool Write(string message, SELoggingPriority priority)
        {
            // Returns false before Initialize succeeds or when the entry is filtered out.
            return m_loggingInstance.Write(message, priority);
        }

        /// <summary>
        /// Handle the exception using the Unexpected Exception policy.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>If returns false, the exception should be thrown.</returns>
        public static bool HandleException(Exception e)
        {
            // This overload always applies the UnexpectedException policy.
            return m_exceptionHandlerInstance.HandleException(SEExceptionPolicy.UnexpectedException, e);
        }
        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="policyType">Type of the policy.</param>
        /// <param name="e">The e.</param>
        /// <returns>If returns false, the exception should be thrown.</returns>
        public static bool HandleException(SEExceptionPolicy policyType, Exception e)
        {
            return m_exceptionHandlerInstance.HandleException(policyType, e);
        }

    }
}
