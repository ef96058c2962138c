/*
 * Resolves exception-handling policies from a file configuration source and applies them to
 * exceptions. Initialize builds a policy factory and an empty policy cache once; HandleException
 * returns false until that has succeeded. Each policy enum value is created from the factory on
 * first use and cached for later calls. Failures inside handling are swallowed and reported as not
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;



namespace CalteBex.Logging
{
    /*****************************************
     * Exception Handling Implementation 
     *****************************************/
    class SEExceptionHandlingImpl
    {
        private ExceptionPolicyFactory m_policyFactory;
        /// <summary>
        /// Filled lazily by HandleException, one entry per policy value used.
        /// </summary>
        private Dictionary<SEExceptionPolicy, ExceptionPolicyImpl> m_exceptionPolicies;
        private bool m_initialized = false;



        public SEExceptionHandlingImpl()
        {
        }

        public bool Initialize(FileConfigurationSource configSource)
        {
            try
            {
                // Repeated calls return true without rebuilding, so cached policies survive.
                if (m_initialized)
                    return true;

                m_policyFactory = new ExceptionPolicyFactory(configSource);
                m_exceptionPolicies = new Dictionary<SEExceptionPolicy, ExceptionPolicyImpl>();

                m_initialized = true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: SEExceptionHandlingImpl could not be initialized.  " + e.Message);
            }
            // Stays false if building the factory threw, so a later call retries.
            return m_initialized;
        }

        public bool HandleException(SEExceptionPolicy policyType, Exception e)
        {
            ExceptionPolicyImpl policy = null;
            bool handled = false;

            if (!m_initialized)
                return false;

            try
            {
                // check for existing policy
                if (m_exceptionPolicies.ContainsKey(policyType))
                    policy = m_exceptionPolicies[policyType];
                else
                {
                    // create a new policy
                    policy = m_policyFactory.Create(policyType.ToString());
                    // The policy is looked up by the enum name, e.g. UnexpectedException creates
                    // the policy named "UnexpectedException"; if Create throws, nothing is cached
                    // and the next call tries again.
                    m_exceptionPolicies.Add(policyType, policy);

                }

                // The policy's own result says whether the caller should rethrow, so the
                // exception counts as handled when it does not.
                handled = !policy.HandleException(e);
            }
            catch { } // don't want exceptions being thrown from exception handler

            // False covers a rethrow result and any exception raised while creating or applying
            // the policy.
            return handled;
        }
    }
}
