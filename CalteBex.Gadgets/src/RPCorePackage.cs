/*
 * Defines a Visual Studio package that the shell loads even with no solution open, registers an
 * About command, and answers the shell's installed-product queries for the About box. Initialize
 * starts InitMenu on a background thread through BeginInvoke. InitMenu waits for the DTE service,
 * finds two top-level menus by caption ignoring case, and hides the second one only when both are
 * present. ShowAboutInfo tries the IDE's web browser and falls back to a message box. The
 * IVsInstalledProduct members build their text from the assembly version, the rpPackages table and
 * an optional build-date attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using System.Security;
using Microsoft.VisualStudio.CommandBars;
using System.IO;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// Command IDs within the command set; only cmdidAbout gets a handler in this class.
    /// </summary>
    internal static class PkgCmdIDList
    {
        public const uint cmdidAbout = 0x100;
        public const uint cmdidSEGadgetsMain = 0x1000;
        public const uint cmdidSEToolsMain = 0x1000;
    }

    /// <summary>
    /// NoSolution auto-load makes the shell load the package at startup; the icon ID 400 here
    /// matches the value IdIcoLogoForAboutbox returns.
    /// </summary>
    [InstalledProductRegistrationAttribute(true, "#100", "#102", "1.0", IconResourceID = 400)]
    [ProvideMenuResource(1000, 1)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0Exp")]
    [ProvideLoadKey("Standard", "1.0", "RocketPack Core", "CalteBex", 101)]
    [Guid(GuidList.guidRPCorePkgString)]
    public sealed class RPCorePackage : Package, IVsInstalledProduct
    {
        /// <summary>
        /// The two captions differ only in where the ampersand access-key marker falls, so each
        /// must match the menu's caption exactly, apart from letter case.
        /// </summary>
        private const string TOOLS_CAPTION = "Slic&kEdit";
        private const string GADGETS_CAPTION = "S&lickEdit";

        /// <summary>
        /// Each row holds a display name and a package GUID string; ProductDetails parses column 1
        /// with the Guid constructor, so a malformed string there throws.
        /// </summary>
        private static string[,] rpPackages={ {"CommandSpy","8715247d-d534-4a25-9d9b-da62ff984bf3"},
                                              {"Editor Gadgets","44398A2C-6715-40B1-B3EC-4757F645710A"},
                                              {"SLOC Graph", "777b0592-d79c-4548-a23d-c4bcdbadff5f"},
                                              {"IDataObject Analyzer", "f9385f79-f06c-462d-adfb-dc8ad1777daa"},
                                              {"File Explorer","0561ef11-cb2a-4901-a43e-0897837f331e"}};

        /// <summary>
        /// Logging is set up in the assembly's own directory before anything else runs, because
        /// Initialize and InitMenu both write through SELogging.
        /// </summary>
        public RPCorePackage()
        {
            string assemblyDir = Assembly.GetExecutingAssembly().Location;
            assemblyDir = Path.GetDirectoryName(assemblyDir);

            CalteBex.Logging.SELogging.Initialize(assemblyDir);
            CalteBex.Logging.SELogging.Write("Entering constructor for RPCore", CalteBex.Logging.SELoggingPriority.Debug);
        }


        /// <summary>
        /// Exists only so InitMenu can be started asynchronously through BeginInvoke.
        /// </summary>
        delegate void InitMenuDelegate();

        protected override void Initialize()
        {
            base.Initialize();
            CalteBex.Logging.SELogging.Write("Entering Initialize for RPCore", CalteBex.Logging.SELoggingPriority.Debug);

            //do the initial menu setup async on another thread 
            //this way we avoid a deadlock when working with MenuCommandService's GlobalInvokeCommand
            InitMenuDelegate asyncInit = new InitMenuDelegate(this.InitMenu);
            // No callback and no EndInvoke, so nothing observes InitMenu's outcome; it catches and
            // logs its own exceptions.
            asyncInit.BeginInvoke(null, null);

            // The About command is registered on the calling thread and does not wait for the menu
            // setup.
            AddMenuCommandHandler(GuidList.guidRPCoreCmdSet, (int)PkgCmdIDList.cmdidAbout, new EventHandler(this.ShowAboutInfo), null);
        }
        private void InitMenu()
        {
            CommandBarControl caltebex_menu = null;
            CommandBarControl gadgets_menu = null;

            //Get the DTE - You need to keep trying until it doesn't return null
            // to find the reference to the menu containing our commands
            EnvDTE.DTE dte = null;
            try
            {
                // Polls every 100 ms for as long as GetService returns null, and sleeps once more
                // even after the DTE arrives.
                while (dte == null)
                {
                    dte = (EnvDTE.DTE)GetService(typeof(DTE));
                    System.Threading.Thread.Sleep(100); 
                }

                CommandBars cbs = (CommandBars)dte.CommandBars;

                CommandBar menuBar = cbs.ActiveMenuBar;

                foreach (CommandBarControl cntrl in menuBar.Controls)
                {
                    // Stops scanning once both menus have been found.
                    if (caltebex_menu != null && gadgets_menu != null)
                        break;

                    if (String.Compare(cntrl.Caption, TOOLS_CAPTION, true) == 0)
                        caltebex_menu = cntrl;

                    if (String.Compare(cntrl.Caption, GADGETS_CAPTION, true) == 0)
                        gadgets_menu = cntrl;
                }

                // If only one of the menus exists, nothing is hidden.
                if (caltebex_menu != null && gadgets_menu != null)
                {
                    gadgets_menu.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // Any COM or cast failure is logged and not rethrown, so the menus stay as they
                // were.
                CalteBex.Logging.SELogging.HandleException(CalteBex.Logging.SEExceptionPolicy.UnexpectedException, ex);
            }
        }

        private void AddMenuCommandHandler(Guid cmdSetGUID, int cmdID, EventHandler eventHandler, EventHandler updateHandler)
        {
            // The service is cast with as, and the About registration passes null for
            // updateHandler.
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            CommandID commandID = new CommandID(cmdSetGUID, cmdID);
            OleMenuCommand menuCommand = new OleMenuCommand(eventHandler, null, updateHandler, commandID);
            mcs.AddCommand(menuCommand);
        }


        private void ShowAboutInfo(object sender, EventArgs e)
        {
            bool bOpenedInBrowser = false;

            // Try to open in Web browser in VS first
            IVsWebBrowsingService webBrowser = GetGlobalService(typeof(SVsWebBrowsingService)) as IVsWebBrowsingService;
            if (webBrowser != null)
            {
                IVsWindowFrame frame = null;
                // The browsing service opens a new frame each time.
                uint navigateFlags = (uint)__VSWBNAVIGATEFLAGS.VSNWB_ForceNew;
                string bstrUrl = "about:CalteBexGadgets";
                // Navigate returns an HRESULT; only S_OK counts as success.
                int hr = webBrowser.Navigate(bstrUrl, navigateFlags, out frame);

                if (hr == VSConstants.S_OK)
                    bOpenedInBrowser = true;
            }

            // Falls back when the browsing service is missing or Navigate returns any other code.
            if (!bOpenedInBrowser)
            {
                try
                {
                    // Fall back to showing a message box
                    System.Windows.Forms.MessageBox.Show("Yo");
                }
                catch (Exception ex)
                {
                    CalteBex.Logging.SELogging.HandleException(CalteBex.Logging.SEExceptionPolicy.UnexpectedException, ex);
                }
            }
        }

        #region IVsInstalledProduct Members

        int IVsInstalledProduct.IdBmpSplash(out uint pIdBmp)
        {
            // Zero is returned for the splash bitmap, with S_OK.
            pIdBmp = 0;

            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.IdIcoLogoForAboutbox(out uint pIdIco)
        {
            pIdIco = 400; // icon to use on the About box

            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.OfficialName(out string pbstrName)
        {
            //take the engineering version and throw away the assembly build number
            String v = "";

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            if (myAssembly != null)
            {
                System.Reflection.AssemblyName myAssemblyName = myAssembly.GetName();
                if (myAssemblyName != null)
                    v = myAssemblyName.Version.Major + "." + myAssemblyName.Version.Minor;
            }

            pbstrName = "CalteBex Gadgets " + v;


            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductDetails(out string pbstrProductDetails)
        {
            StringBuilder sb = new StringBuilder();

            //Report which RP packages are installed
            IVsShell shell = this.GetService(typeof(IVsShell)) as IVsShell;
            if (shell != null)
            {
                sb.Append("Installed Packages: ");
                // The capacity of 3 is only an initial size; the list grows to hold every
                // installed row.
                List<string> installedRPs = new List<string>(3);
                for (int i = 0; i < rpPackages.GetLength(0); i++)
                {
                    int isInstalled = 0;
                    Guid guidPackage = new Guid(rpPackages[i, 1]);
                    // A package is listed only when the call returns S_OK and the flag is
                    // positive. If the shell service is missing, the whole "Installed Packages"
                    // line is left out.
                    if(shell.IsPackageInstalled(ref guidPackage, out isInstalled) == VSConstants.S_OK)
                        if (isInstalled > 0)
                            installedRPs.Add(rpPackages[i, 0]);
                }
                sb.Append(String.Join(" , ", installedRPs.ToArray()));
                sb.Append("\r\n");
            }

            //version number 
            Assembly rpCoreAssembly = Assembly.GetExecutingAssembly();
            // Unlike OfficialName, this prints the full four-part version.
            sb.AppendFormat("Version: {0}\r\n", rpCoreAssembly.GetName().Version);

            object[] customAtts = rpCoreAssembly.GetCustomAttributes(typeof(CalteBex.MSVSP.Core.BuildDateAttribute), false);

            // The build date is added only when exactly one attribute is found. The format item
            // starts with a space, so two spaces come before the date.
            if(customAtts.Length == 1)
            {
                CalteBex.MSVSP.Core.BuildDateAttribute buildDate = (CalteBex.MSVSP.Core.BuildDateAttribute)customAtts[0];
                sb.AppendFormat("Build date: {0: MM/dd/yyyy HH:mm}\r\n", buildDate.TimeStamp);
            }

            pbstrProductDetails = sb.ToString();

            return VSConstants.S_OK;
        }

        int IVsInstalledProduct.ProductID(out string pbstrPID)
        {
            // A fixed ID that does not depend on the version.
            pbstrPID = "CalteBex Gadgets";

            return VSConstants.S_OK;
        }

        #endregion

    }
}
