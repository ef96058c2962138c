using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio;
using CalteBex.Logging;

namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// This GUID is the tool window's persistence identity, so changing it loses any saved window
    /// layout and position.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class FileXToolWindow : ToolWindowPane, IOleCommandTarget
    {
        FileXControl control;

        /// <summary>
        ///  Make a tool window to view the files in the currently selected directory.
        /// </summary>
        public FileXToolWindow() : base(null)
        {
            // Logging must already be initialized, which the package constructor does before any
            // window can be made.
            SELogging.Write("Entering constructor of File Explorer tool window", SELoggingPriority.Information);

            // Set the window title reading it from the resources.
            this.Caption = FileXPackage.GetResourceString(108);
            // The toolbar for the window
            this.ToolBar = new CommandID(GuidList.guidFileXToolbar, 768);
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            // The control is created once here, so the null checks below only matter if
            // construction failed partway.
            control = new FileXControl();
        }

        /// <summary>
        /// The shell hosts whatever this returns as the window's content.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return control;
            }
        }

        /// <summary>
        /// Get the active directory
        /// </summary>
        public System.IO.DirectoryInfo SelectedDirectoryInfo
        {
            get
            {
                if (control != null)
                    return control.SelectedDirectoryInfo;
                return null;
            }
        }

        /// <summary>
        /// Get the selected files
        /// </summary>
        public IEnumerable SelectedFiles
        {
            get
            {
                if (control != null)
                    return control.SelectedFiles;
                return null;
            }
        }

        /// <summary>
        /// Navigate to the specified directory.
        /// </summary>
        /// <param name="directory"></param>
        public void NavigateTo(string directory)
        {
            if (control != null)
                control.NavigateTo(directory);
        }

        /// <summary>
        /// Layout is restored only after the frame exists, since the control may depend on being
        /// sited in it.
        /// </summary>
        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();
            control.RestoreLayout();
        }

        /// <summary>
        /// The layout is saved before base disposal tears down the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            control.SaveLayout();
            // we now have to remember to call Dispose on our base class!
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only commands from the FileX command set go to the control; everything else gets
        /// 0x80040104, OLECMDERR_E_UNKNOWNGROUP, so the shell keeps routing them.
        /// </summary>
        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (control != null && pguidCmdGroup == GuidList.guidFileXCmdSet)
                return control.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_UNKNOWNGROUP;
        }

        /// <summary>
        /// Same group filter as Exec, so status and execution always agree on which commands the
        /// control owns.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (control != null && pguidCmdGroup == GuidList.guidFileXCmdSet)
            {
                return control.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
            }
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_UNKNOWNGROUP;
        }
    }
}
