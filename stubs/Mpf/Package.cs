// Stand-in for Microsoft.VisualStudio.Shell.Package of the managed package framework (MPF).
// The real one (Microsoft.VisualStudio.Shell.15.0) loads WPF in SetSite, which Mono lacks; this one
// holds only what the product calls, and talks to its host (stubs/Ide) through the shell services.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

[assembly: InternalsVisibleTo("Ide")]

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// The stub's GetService knows one service of the package's own, the command service; every
    /// other type goes to the site. The MPF's Package also implements IServiceContainer, so
    /// services added to the package are found there, which this stub does not do.
    /// </summary>
    public abstract class Package : IVsPackage, IServiceProvider, IDisposable
    {
        static IServiceProvider s_globalProvider;
        IServiceProvider m_site;
        OleMenuCommandService m_menuService;
        readonly Dictionary<string, ToolWindowPane> m_toolWindows = new Dictionary<string, ToolWindowPane>();
        readonly Dictionary<Type, DialogPage> m_pages = new Dictionary<Type, DialogPage>();

        protected Package() { }

        /// <summary>The services of the host, the same for every package.</summary>
        public static object GetGlobalService(Type serviceType)
        {
            return s_globalProvider == null ? null : s_globalProvider.GetService(serviceType);
        }

        protected virtual void Initialize() { }

        /// <summary>The package's own command service first, then the host's services.</summary>
        protected object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService) || serviceType == typeof(OleMenuCommandService))
                return MenuService;
            return m_site == null ? null : m_site.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        internal OleMenuCommandService MenuService
        {
            get
            {
                if (m_menuService == null)
                    m_menuService = new OleMenuCommandService(this);
                return m_menuService;
            }
        }

        /// <summary>
        /// Finds the pane of a tool window, creating it with a frame from IVsUIShell.CreateToolWindow
        /// when asked to.
        /// </summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            string key = toolWindowType.FullName + "#" + id;
            ToolWindowPane pane;
            if (m_toolWindows.TryGetValue(key, out pane) || !create)
                return pane;

            pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            pane.Package = this;
            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid clsid = Guid.Empty;
            Guid persistenceSlot = toolWindowType.GUID;
            Guid autoActivate = Guid.Empty;
            IVsWindowFrame frame;
            ErrorHandler.ThrowOnFailure(uiShell.CreateToolWindow(0, (uint)id, pane, ref clsid, ref persistenceSlot,
                ref autoActivate, null, pane.Caption, null, out frame));
            pane.Frame = frame;
            Control control = pane.Window as Control;
            if (control != null && control.Site == null)
                control.Site = new PaneSite(this, control);
            m_toolWindows[key] = pane;
            pane.OnToolWindowCreated();
            return pane;
        }

        /// <summary>Opens Tools > Options on the page, as the IDE's Tools.Options command with the page GUID.</summary>
        public void ShowOptionPage(Type optionsPageType)
        {
            IVsUIShell uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
            Guid cmdGroup = VSConstants.GUID_VSStandardCommandSet97;
            object arg = optionsPageType.GUID.ToString("B");
            uiShell.PostExecCommand(ref cmdGroup, (uint)VSConstants.VSStd97CmdID.ToolsOptions, 0, ref arg);
        }

        /// <summary>The page object of a ProvideOptionPage type, made and sited once.</summary>
        protected DialogPage GetDialogPage(Type dialogPageType)
        {
            DialogPage page;
            if (!m_pages.TryGetValue(dialogPageType, out page))
            {
                page = (DialogPage)Activator.CreateInstance(dialogPageType);
                page.Site = new PaneSite(this, page);
                m_pages[dialogPageType] = page;
            }
            return page;
        }

        internal DialogPage HostGetDialogPage(Type dialogPageType)
        {
            return GetDialogPage(dialogPageType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            foreach (ToolWindowPane pane in m_toolWindows.Values)
                ((IDisposable)pane).Dispose();
            m_toolWindows.Clear();
            foreach (DialogPage page in m_pages.Values)
                page.Dispose();
            m_pages.Clear();
        }

        #region IVsPackage

        int IVsPackage.SetSite(OleInterop.IServiceProvider psp)
        {
            m_site = psp as IServiceProvider;
            if (m_site != null)
            {
                if (s_globalProvider == null)
                    s_globalProvider = m_site;
                Initialize();
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The stub always lets the package close. The MPF's Package asks its protected virtual
        /// QueryClose, which subclasses can override to refuse.
        /// </summary>
        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return VSConstants.S_OK;
        }

        int IVsPackage.Close()
        {
            Dispose();
            return VSConstants.S_OK;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// The stub returns E_NOTIMPL. The MPF's Package creates the tool window whose persistence
        /// slot matches the GUID.
        /// </summary>
        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            return VSConstants.E_NOTIMPL;
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            return VSConstants.S_OK;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        /// <summary>Sites a pane's control or a page in its package, so GetService reaches the package's services.</summary>
        sealed class PaneSite : System.ComponentModel.ISite
        {
            readonly Package m_package;
            readonly System.ComponentModel.IComponent m_component;

            public PaneSite(Package package, System.ComponentModel.IComponent component)
            {
                m_package = package;
                m_component = component;
            }

            public System.ComponentModel.IComponent Component { get { return m_component; } }
            public System.ComponentModel.IContainer Container { get { return null; } }
            public bool DesignMode { get { return false; } }
            public string Name { get; set; }
            public object GetService(Type serviceType) { return m_package.GetService(serviceType); }
        }
    }
}
