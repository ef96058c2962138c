/*
 * Registers the SLOC report commands with the Visual Studio shell and routes each one to the
 * single ToolWindow. The constructor starts logging, and Initialize binds three command IDs from
 * the command set to handlers. The tool-window command and the full-report command both scan the
 * whole solution. The report command reads the current shell selection and scans either the
 * selected project or the selected file. Each handler finds or creates the tool window, hands it
 * the work, and then shows its frame; failures are logged and shown in a message box.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using CalteBex.Logging;

namespace CalteBex.Gadgets.SLOCGraph
{ 
    /// <summary>
    /// Resource IDs for strings shown to the user; ToolWindowTitle supplies the tool window's
    /// caption.
    /// </summary>
    internal class StringsId
    {
        public const int ToolWindowTitle = 120;
        public const int CantCreateTool = 121;

        private StringsId() { }
    };

    /// <summary>
    /// Command IDs that identify this package's menu commands within the guidSLOCGraphCmdSet
    /// command set.
    /// </summary>
    internal class PkgCmdIDList
    {
        public const uint MenuCommand = 0x100;
        public const uint ShowToolWindowCommand = 0x101;
        public const uint ShowSLOCReportCommand = 0x102;
        public const uint ShowFullSLOCReportCommand = 0x103;

        private PkgCmdIDList() { }
    };
    
    /// <summary>
    /// Registration attributes: the package GUID, a menu resource, and a single-instance tool
    /// window that docks as a document (MDI) window.
    /// </summary>
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0Exp"),
    ProvideLoadKey("Standard", "1.0", "RocketPack SLOCGraph", "CalteBex", 101),
    Guid(PackageGuids.guidSLOCGraphPackageString),
    ProvideMenuResource(1000, 1),
    ProvideToolWindow(typeof(ToolWindow), Style = VsDockStyle.MDI, MultiInstances = false)
    ]
    public class SLOCGraphPackage : Package
    {
        public SLOCGraphPackage()
        {
            // Logging is initialized with the directory of this assembly before the first log
            // write below.
            string asmPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            asmPath = System.IO.Path.GetDirectoryName(asmPath);
            SELogging.Initialize(asmPath);                       

            SELogging.Write("Entering constructor for SLOC Report", SELoggingPriority.Debug);
        }
        
        protected override void Initialize()
        {
            // base.Initialize runs first so that GetService can return the shell's menu command
            // service; if that service is unavailable, no commands are added.
            base.Initialize();            
            // Add a command to the Tools menu:
            SELogging.Write("Entering Initialize for SLOC Report", SELoggingPriority.Debug);
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if ( null != mcs )
            {
                // Add the ShowToolWindow command:
                CommandID toolwndCommandID = new CommandID(PackageGuids.guidSLOCGraphCmdSet, (int)PkgCmdIDList.ShowToolWindowCommand);
                MenuCommand menuToolWin = new MenuCommand(new EventHandler(this.ShowToolWindow), toolwndCommandID);
                mcs.AddCommand( menuToolWin );

                // Add the ShowSLOCReport command:
                CommandID slocReportCommandID = new CommandID(PackageGuids.guidSLOCGraphCmdSet, (int)PkgCmdIDList.ShowSLOCReportCommand);
                MenuCommand menuSlocReport = new MenuCommand(new EventHandler(this.OnShowSlocReport), slocReportCommandID);
                mcs.AddCommand( menuSlocReport );


                // Add the ShowFullSLOCReport command:
                CommandID fullSlocReportCommandID = new CommandID(PackageGuids.guidSLOCGraphCmdSet, (int)PkgCmdIDList.ShowFullSLOCReportCommand);
                MenuCommand menuFullSlocRepWindow = new MenuCommand(new EventHandler(this.OnShowFullSlocReport), fullSlocReportCommandID);
                mcs.AddCommand( menuFullSlocRepWindow );
            }

        }

        /// <summary>
        /// Reads the shell's current selection and returns it as an IVsProject along with the
        /// selected item's ID, or returns null with selItemID 0 when nothing usable is selected or
        /// the hierarchy is not a project.
        /// </summary>
        private IVsProject GetSelectedProject(out uint selItemID)
        {
            IVsMonitorSelection monSel = SLOCGraphPackage.GetGlobalService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
            if (monSel != null)
            {
                IntPtr hier;
                uint itemid;
                IVsMultiItemSelect mis;
                IntPtr ppunk;

                // The returned pointers are released once the hierarchy is an object.
                monSel.GetCurrentSelection(out hier, out itemid, out mis, out ppunk);
                // ppunk is not used, so its reference is dropped straight away.
                if (ppunk != System.IntPtr.Zero)
                    Marshal.Release(ppunk);

                if (hier != System.IntPtr.Zero)
                {
                    IVsHierarchy vsHier = Marshal.GetObjectForIUnknown(hier) as IVsHierarchy;  
                    Marshal.Release(hier);
                    if (vsHier != null)
                    {
                        IVsProject prj = vsHier as IVsProject;
                        if (prj != null)
                        {
                            selItemID = itemid;
                            return prj;
                        }
                    }
                }
            }

            selItemID = 0; 
            return null;
        }

        /// <summary>
        /// Scans the whole solution into the tool window, then shows the window frame; the frame is
        /// shown even when no DTE or solution is available, in which case no scan runs.
        /// </summary>
        private void OnShowFullSlocReport(object sender, EventArgs e)
        {
            try
            {
                ToolWindowPane window = this.FindToolWindow(typeof(ToolWindow), 0, true);
                if( window != null )
                {                    
                    EnvDTE.DTE dte = GetGlobalService( typeof(EnvDTE.DTE) ) as EnvDTE.DTE;                    
                    if (dte != null)
                    {
                        EnvDTE.Solution sln = dte.Solution;
                        if (sln != null)
                        {
                            ToolWindow tw = window as ToolWindow;
                            tw.ShowFullReport(sln);
                        }
                    }

                    IVsWindowFrame frame = (IVsWindowFrame)window.Frame;
                    // ThrowOnFailure turns a failing HRESULT from Show into an exception, which
                    // the catch below logs and reports in a message box.
                    ErrorHandler.ThrowOnFailure(frame.Show());
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);

                String msg = "Error generating SLOC report : " + ex.Message;
                System.Windows.Forms.MessageBox.Show(msg, "SLOC Report", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);                
            }
        }
        private void OnShowSlocReport(object sender, EventArgs e)
        {
            try
            {
                uint itemid;
                IVsProject prj = this.GetSelectedProject(out itemid);
                if (prj != null)
                {
                    // The project root item is mapped to its automation Project through
                    // VSHPROPID_ExtObject and scanned as a whole; any other item is treated as a
                    // file whose path GetMkDocument returns.
                    if (itemid == VSConstants.VSITEMID_ROOT)
                    {
                        IVsHierarchy hier = prj as IVsHierarchy;
                        if (hier != null)
                        {
                            object obj;
                            int hr = hier.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_ExtObject, out obj);
                            if (hr == VSConstants.S_OK && obj != null)
                            {
                                EnvDTE.Project proj = obj as EnvDTE.Project;
                                if (proj != null)
                                {
                                    this.ShowSlocReportForProject(proj);
                                }
                            }
                        }
                    }
                    else
                    {
                        string filePath;
                        prj.GetMkDocument(itemid, out filePath);
                                                
                        this.ShowSlocReportForFile(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);

                String msg = "Error generating SLOC report : " + ex.Message;
                System.Windows.Forms.MessageBox.Show(msg, "SLOC Report", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);                
            }
        }

        /// <summary>
        /// Scans the project first and then shows the frame; a failing HRESULT from Show becomes an
        /// exception that OnShowSlocReport catches and reports.
        /// </summary>
        private void ShowSlocReportForProject(EnvDTE.Project projToScan)
        {            
            // Get the instance number 0 of this tool window. This window is single instance so this instance
            // is actually the only one.
            // The last flag is set to true so that if the tool window does not exists it will be created.
            ToolWindowPane window = this.FindToolWindow(typeof(ToolWindow), 0, true);
            if (null != window)
            {
                ToolWindow tool = window as ToolWindow;
                tool.ScanOneProject(projToScan);

                IVsWindowFrame frame = (IVsWindowFrame)window.Frame;
                ErrorHandler.ThrowOnFailure(frame.Show());                                
            }
        }
        /// <summary>
        /// Works like ShowSlocReportForProject but hands the tool window a single file path taken
        /// from the selected item.
        /// </summary>
        private void ShowSlocReportForFile(string filePath)
        {            
            // Get the instance number 0 of this tool window. This window is single instance so this instance
            // is actually the only one.
            // The last flag is set to true so that if the tool window does not exists it will be created.
            ToolWindowPane window = this.FindToolWindow(typeof(ToolWindow), 0, true);
            if (null != window)
            {
                ToolWindow tool = window as ToolWindow;
                tool.ScanOneFile(filePath);

                IVsWindowFrame frame = (IVsWindowFrame)window.Frame;
                ErrorHandler.ThrowOnFailure(frame.Show());                
            }
        }


        /// <summary>
        /// The tool-window command opens the window with a full solution report rather than an
        /// empty pane.
        /// </summary>
        private void ShowToolWindow(object sender, EventArgs e)
        {
            this.OnShowFullSlocReport(sender, e);
        }

        /// <summary>
        /// Loads a string from the package's resources by name, keyed on this package type's GUID;
        /// a failing HRESULT is thrown as an exception instead of being returned.
        /// </summary>
        public static string GetResourceString(string resourceName)
        {
            string resourceValue;
            IVsResourceManager resourceManager = (IVsResourceManager)GetGlobalService(typeof(SVsResourceManager));

            Guid typeGuid = typeof(SLOCGraphPackage).GUID;
            int hr = resourceManager.LoadResourceString(ref typeGuid, -1, resourceName, out resourceValue);
            ErrorHandler.ThrowOnFailure(hr);

            return resourceValue;
        }

        /// <summary>
        /// Numeric IDs are looked up by "#" followed by the number, so ToolWindowTitle (120)
        /// becomes "#120".
        /// </summary>
        public static string GetResourceString(int resourceID)
        {
            return GetResourceString(string.Format("#{0}", resourceID));
        }        
    }       
}
