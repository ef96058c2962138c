// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the shell services
// (SVsUIShell with its window frames, SVsResourceManager, SVsShell, SVsStatusbar).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace CalteBex.Ide
{
    public class UIShellImpl
    {
        readonly IdeForm m_ide;

        public UIShellImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        /// <summary>A frame for a tool window pane: a tab with the pane's control and its toolbar.</summary>
        public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot,
            ref Guid rguidAutoActivate, Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
        {
            var pane = (ToolWindowPane)punkTool;
            ppWindowFrame = m_ide.Ui(() => new ToolFrame(m_ide, pane, pszCaption).Frame);
            return VSConstants.S_OK;
        }

        /// <summary>Runs a command once the current one is done.</summary>
        public int PostExecCommand(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn)
        {
            Guid group = pguidCmdGroup;
            object arg = pvaIn;
            m_ide.BeginInvoke((Action)(() => m_ide.Commands.Execute(group, (int)nCmdID, arg)));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// fImmediateUpdate is ignored here, and the update always runs at once. Visual Studio
        /// updates immediately only when it is nonzero and otherwise at its next idle.
        /// </summary>
        public int UpdateCommandUI(int fImmediateUpdate)
        {
            m_ide.UpdateCommandUI();
            return VSConstants.S_OK;
        }

        /// <summary>Shows a context menu of the command tables; its commands go to the target first.</summary>
        public int ShowContextMenu(uint dwCompRole, ref Guid rclsidActive, int nMenuId, POINTS[] pos, IOleCommandTarget pCmdTrgtActive)
        {
            Guid guid = rclsidActive;
            m_ide.Ui(() => m_ide.Commands.BuildContextMenu(guid, nMenuId, pCmdTrgtActive).Show(new Point(pos[0].x, pos[0].y)));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// This stub does nothing and the cursor stays as it is, whereas Visual Studio's
        /// SetWaitCursor shows the wait cursor.
        /// </summary>
        public int SetWaitCursor()
        {
            return VSConstants.S_OK;
        }
    }

    /// <summary>The frame of a tool window: a tab of the main window.</summary>
    public class ToolFrame
    {
        readonly IdeForm m_ide;

        public ToolFrame(IdeForm ide, ToolWindowPane pane, string caption)
        {
            m_ide = ide;
            Pane = pane;
            Page = new TabPage(caption) { Tag = this };
            var control = (Control)pane.Window;
            control.Dock = DockStyle.Fill;
            Page.Controls.Add(control);
            if (pane.ToolBar != null)
                Page.Controls.Add(ide.Commands.BuildToolbar(pane.ToolBar, pane as IOleCommandTarget));
            Frame = ComProxy.Wrap<IVsWindowFrame>(this);
        }

        public ToolWindowPane Pane { get; private set; }
        public TabPage Page { get; private set; }
        public IVsWindowFrame Frame { get; private set; }

        public int Show()
        {
            m_ide.ShowPage(Page);
            m_ide.UpdateCommandUI();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// In this stub ShowNoActivate does exactly what Show does, whereas Visual Studio shows the
        /// frame without activating it.
        /// </summary>
        public int ShowNoActivate()
        {
            return Show();
        }

        public int Hide()
        {
            m_ide.HidePage(Page);
            return VSConstants.S_OK;
        }

        public int CloseFrame(uint grfSaveOptions)
        {
            return Hide();
        }

        public int IsVisible()
        {
            return m_ide.Ui(() => m_ide.Tabs.TabPages.Contains(Page)) ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        public int IsOnScreen(out int pfOnScreen)
        {
            pfOnScreen = m_ide.Ui(() => m_ide.Tabs.SelectedTab == Page) ? 1 : 0;
            return VSConstants.S_OK;
        }

        public int SetProperty(int propid, object var)
        {
            if (propid == (int)__VSFPROPID.VSFPROPID_Caption)
                m_ide.Ui(() => Page.Text = (string)var);
            return VSConstants.S_OK;
        }

        public int GetProperty(int propid, out object pvar)
        {
            pvar = null;
            if (propid == (int)__VSFPROPID.VSFPROPID_Caption)
                pvar = Page.Text;
            else if (propid == (int)__VSFPROPID.VSFPROPID_DocView)
                pvar = Pane;
            else
                return VSConstants.E_NOTIMPL;
            return VSConstants.S_OK;
        }
    }

    /// <summary>Package strings (#108 and the like) from each package's VSPackage.resx.</summary>
    public class ResourceManagerImpl
    {
        readonly IdeForm m_ide;

        public ResourceManagerImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public int LoadResourceString(ref Guid guidPackage, int culture, string pszResourceName, out string pbstrValue)
        {
            pbstrValue = null;
            Package package = m_ide.FindPackage(guidPackage);
            if (package != null)
                pbstrValue = PackageString(package, pszResourceName);
            return pbstrValue == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public static string PackageString(Package package, string name)
        {
            using (Stream stream = package.GetType().Assembly.GetManifestResourceStream("VSPackage.resources"))
            {
                if (stream == null)
                    return null;
                using (var set = new ResourceSet(stream))
                    return set.GetString(name.TrimStart('#')) ?? set.GetString(name);
            }
        }
    }

    public class VsShellImpl
    {
        readonly IdeForm m_ide;

        public VsShellImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        /// <summary>A package is installed when the IDE loaded it.</summary>
        public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled)
        {
            pfInstalled = m_ide.FindPackage(guidPackage) != null ? 1 : 0;
            return VSConstants.S_OK;
        }
    }

    /// <summary>The status strip: its text and a progress bar.</summary>
    public class StatusbarImpl
    {
        readonly IdeForm m_ide;
        int m_frozen;

        public StatusbarImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public int SetText(string pszText)
        {
            if (m_frozen == 0)
                m_ide.Ui(() => m_ide.StatusText.Text = pszText);
            return VSConstants.S_OK;
        }

        public int GetText(out string pszText)
        {
            pszText = m_ide.Ui(() => m_ide.StatusText.Text);
            return VSConstants.S_OK;
        }

        public int Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal)
        {
            m_ide.Ui(() =>
            {
                ToolStripProgressBar bar = m_ide.StatusProgress;
                bar.Visible = fInProgress != 0;
                bar.Maximum = (int)Math.Max(nTotal, 1);
                bar.Value = (int)Math.Min(nComplete, (uint)bar.Maximum);
                if (fInProgress != 0)
                    m_ide.StatusText.Text = pwszLabel;
            });
            if (pdwCookie == 0)
                pdwCookie = 1;
            return VSConstants.S_OK;
        }

        public int Clear()
        {
            return SetText("");
        }

        public int FreezeOutput(int fFreeze)
        {
            m_frozen = fFreeze;
            return VSConstants.S_OK;
        }

        public int IsFrozen(out int pfFrozen)
        {
            pfFrozen = m_frozen;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Animation is ignored in this stub and nothing plays in the status strip, whereas Visual
        /// Studio starts or stops the given status bar animation.
        /// </summary>
        public int Animation(int fOnOff, ref object pvIcon)
        {
            return VSConstants.S_OK;
        }
    }
}
