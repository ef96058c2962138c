/*
 * Defines the tool window pane that hosts a MyControl. The constructor sets the caption from a
 * resource string, the toolbar command id and the bitmap, then creates the control and subscribes
 * to its toolbar-refresh event. That handler asks the owning package to re-evaluate its command
 * status, so toolbar buttons reflect the control's state. Window hands the control to the shell
 * for display.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using System.ComponentModel.Design;
using CalteBex.Logging;

namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
    /// <summary>
    /// The shell uses this id to recognise the window when saving and restoring its layout.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class MyToolWindow : ToolWindowPane
    {
        private MyControl m_control;

        public MyToolWindow() : base(null)
        {
            SELogging.Write("Entering constructor of Data Object Analyzer tool window", SELoggingPriority.Information);
            this.Caption = IDataObjectAnalyzer.GetResourceString(108);
            this.ToolBar = new System.ComponentModel.Design.CommandID(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.mnidIDataObjectAnalyzerMenu);
            base.BitmapResourceID = 301;
            base.BitmapIndex = 0;
            m_control = new MyControl();
            m_control.OnRefreshToolbar += new MyControl.RefreshToolbarDelegate(Control_OnRefreshToolbar);
        }

        private void Control_OnRefreshToolbar()
        {
            //Invalidate toolbar command status
            IDataObjectAnalyzer package = ((IDataObjectAnalyzer)this.Package);
            // The cast passes null through, so this skips the refresh while no package is
            // attached.
            if (package != null)
            {
                package.RefreshCommandStatus(null,null);
            }
        }

        public override IWin32Window Window
        {
            get { return m_control; }
        }

        public MyControl IDataObjectAnalyzerControl
        {
            get
            {
                return m_control;
            }
        }
    }
}
