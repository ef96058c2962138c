namespace CalteBex.Gadgets.SLOCGraph
{
    using System;    
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell;    
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell.Interop;
    using EnvDTE;

    //Define a Guid for our ToolWindow Persistance
    [Guid(PackageGuids.guidSLOCGraphToolWindowPersistString)]


    public class ToolWindow : ToolWindowPane
    {
        ToolWindowControl control;

        /// <summary>
        /// The control is created in the constructor, so the Scan methods here only skip work if
        /// construction failed partway.
        /// </summary>
        public ToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = SLOCGraphPackage.GetResourceString(StringsId.ToolWindowTitle);
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;
            control = new ToolWindowControl();
          
        }

        /// <summary>
        /// The shell hosts this control as the window content.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get { return control; }
        }


        internal void ScanOneProject(Project projToScan)
        {
            if (control != null)
            {
                control.ScanOneProject(projToScan);
            }
        }
        internal void ScanOneFile(string filePath)
        {
            if (control != null)
            {
                control.ScanOneFile(filePath);
            }
        }

        internal void ShowFullReport(Solution sln)
        {
            if (control != null)
            {
                control.ShowFullReport(sln);
            }
        }
    }
}
