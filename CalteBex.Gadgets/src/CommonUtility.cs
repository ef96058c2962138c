using System.Windows.Forms;
using System.Text;

using Microsoft.VisualStudio.Shell;

using EnvDTE;
using EnvDTE80;

using Microsoft.Win32;

using CalteBex.Logging;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// This class provides APIs that are miscelaneous utilities for the Gadgets.
    /// </summary>
    public class CommonUtility
    {
        /// <summary>
        /// Returns null when the DTE service is unavailable or the package name is null or empty.
        /// </summary>
        public static RegistryKey GetPersistenceKey(string packageName)
        {
            RegistryKey key = null;
            DTE dte = Package.GetGlobalService(typeof(DTE)) as DTE;
            if (dte == null || packageName == null || packageName == "")
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(dte.RegistryRoot);
            sb.AppendFormat("\\CalteBex\\{0}", packageName);
            // Opens the key under HKCU at the environment's registry root plus CalteBex and the
            // package name, creating it when absent.
            key = Registry.CurrentUser.CreateSubKey(sb.ToString());

            return key;
        }
    }
}
