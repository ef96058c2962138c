// Stand-in for the MPF's DialogPage (see Package.cs): a Tools > Options page the host shows and notifies.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    public class DialogPage : Component, IWin32Window
    {
        public enum ApplyKind { Apply, Cancel, CancelNoNavigate }

        public DialogPage()
        {
            SettingsRegistryPath = "DialogPage";
        }

        public string SettingsRegistryPath { get; set; }

        /// <summary>The page's view; the host shows this control on the options page.</summary>
        protected virtual IWin32Window Window { get { return null; } }

        IntPtr IWin32Window.Handle { get { return Window.Handle; } }

        protected virtual void OnActivate(CancelEventArgs e) { }
        protected virtual void OnApply(PageApplyEventArgs e) { }
        protected virtual void OnDeactivate(CancelEventArgs e) { }
        protected virtual void OnClosed(EventArgs e) { }

        // What the host calls while the options dialog shows the page.
        internal IWin32Window HostWindow { get { return Window; } }
        internal bool HostActivate() { var e = new CancelEventArgs(); OnActivate(e); return !e.Cancel; }
        internal bool HostDeactivate() { var e = new CancelEventArgs(); OnDeactivate(e); return !e.Cancel; }
        internal void HostApply(ApplyKind kind) { OnApply(new PageApplyEventArgs { ApplyBehavior = kind }); }
        internal void HostClosed() { OnClosed(EventArgs.Empty); }
    }

    public class PageApplyEventArgs : EventArgs
    {
        public DialogPage.ApplyKind ApplyBehavior { get; set; }
    }
}
