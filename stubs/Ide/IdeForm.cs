// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the main window.
// Loads every package assembly of its folder, creates each Package, sites it and calls Initialize;
// gives the services the product asks for; hosts tool windows and documents as tabs, the Output
// window below them, Solution Explorer on the left and a status strip.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm : Form
    {
        /// <summary>
        /// Lays out the main window and registers the services that packages ask for in a
        /// dictionary keyed by type. It loads and sites the packages and routes menu commands and
        /// shortcut keys through the command table. Calls from other threads wait until the window
        /// handle exists and are then marshalled to the UI thread.
        /// </summary>
        public const string RegistryRoot = "Software\\Microsoft\\VisualStudio\\8.0Exp";

        readonly MenuStrip m_menu = new MenuStrip();
        readonly StatusStrip m_statusStrip = new StatusStrip();
        readonly ToolStripStatusLabel m_statusText = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        readonly ToolStripProgressBar m_progress = new ToolStripProgressBar { Visible = false };
        readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        readonly SplitContainer m_outer = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        readonly SplitContainer m_inner = new SplitContainer { Dock = DockStyle.Fill };
        readonly List<Package> m_packages = new List<Package>();
        readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();
        readonly ServiceSite m_site;

        public IdeForm()
        {
            Text = "CalteBex IDE";
            Size = new Size(1100, 760);
            Commands = new CommandTable(this);
            Dte = new DteImpl(this);
            Shell = new UIShellImpl(this);
            Output = new OutputWindowImpl(this);
            m_site = new ServiceSite(this);

            m_statusStrip.Items.AddRange(new ToolStripItem[] { m_statusText, m_progress });
            m_inner.Panel2.Controls.Add(m_tabs);
            m_outer.Panel1.Controls.Add(m_inner);
            m_outer.Panel2.Controls.Add(Output.View);
            Controls.Add(m_outer);
            Controls.Add(m_menu);
            Controls.Add(m_statusStrip);
            MainMenuStrip = m_menu;
            m_outer.SplitterDistance = 520;
            m_inner.SplitterDistance = 220;
            m_tabs.SelectedIndexChanged += (s, e) => UpdateCommandUI();

            AddService(typeof(EnvDTE.DTE), Dte.Object);
            AddService(typeof(SVsUIShell), ComProxy.Wrap<IVsUIShell>(Shell));
            AddService(typeof(SVsResourceManager), ComProxy.Wrap<IVsResourceManager>(new ResourceManagerImpl(this)));
            AddService(typeof(SVsShell), ComProxy.Wrap<IVsShell>(new VsShellImpl(this)));
            AddService(typeof(IVsShell), GetHostService(typeof(SVsShell)));
            AddService(typeof(SVsStatusbar), ComProxy.Wrap<IVsStatusbar>(new StatusbarImpl(this)));
            AddService(typeof(SOleComponentUIManager), ComProxy.Wrap<IOleComponentUIManager>(new ComponentUIManagerImpl(this)));
            AddService(typeof(Microsoft.VisualStudio.TextManager.Interop.SVsTextManager), ComProxy.Wrap<Microsoft.VisualStudio.TextManager.Interop.IVsTextManager>(new TextManagerImpl(this)));
            InitRunningDocuments();
            AddOwnCommands();
            InitSolutionExplorer();
            FormClosing += (s, e) => ClosePackages();
            Win32Bridge.Register(this);
            ClipboardChanged += (s, e) => Win32Bridge.NotifyClipboardViewer();
            // The clipboard viewer chain hears of every change, whichever program made it, within a moment.
            m_clipboardSeen = ClipboardState();
            new Timer { Interval = 300, Enabled = true }.Tick += (s, e) => WatchClipboard();
            Application.Idle += UpdateCommandUIOnIdle;
            // The window is made now, on the thread that runs it: package code that calls in from a
            // worker thread while the packages load (RPCorePackage.InitMenu) must be marshalled here.
            CreateHandle();
        }

        public CommandTable Commands { get; private set; }
        public DteImpl Dte { get; private set; }
        public UIShellImpl Shell { get; private set; }
        public OutputWindowImpl Output { get; private set; }
        public IEnumerable<Package> Packages { get { return m_packages; } }
        public TabControl Tabs { get { return m_tabs; } }
        public MenuStrip MainMenu { get { return m_menu; } }
        public ToolStripStatusLabel StatusText { get { return m_statusText; } }
        public ToolStripProgressBar StatusProgress { get { return m_progress; } }
        public SplitContainer ExplorerSplit { get { return m_inner; } }

        /// <summary>The argument of the IDE's own command being executed.</summary>
        public object CommandArgument { get; set; }

        public void AddService(Type serviceType, object service)
        {
            m_services[serviceType] = service;
        }

        public object GetHostService(Type serviceType)
        {
            object service;
            return m_services.TryGetValue(serviceType, out service) ? service : null;
        }

        /// <summary>Runs the action on the UI thread, as COM marshals a call from another thread.</summary>
        public void Ui(Action action)
        {
            WaitForWindow();
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        public T Ui<T>(Func<T> func)
        {
            WaitForWindow();
            return InvokeRequired ? (T)Invoke(func) : func();
        }

        readonly System.Threading.Thread m_uiThread = System.Threading.Thread.CurrentThread;
        readonly System.Threading.ManualResetEvent m_windowCreated = new System.Threading.ManualResetEvent(false);

        /// <summary>A call from another thread before the window exists (packages start threads while they load) waits for it.</summary>
        void WaitForWindow()
        {
            if (!IsHandleCreated && System.Threading.Thread.CurrentThread != m_uiThread)
                m_windowCreated.WaitOne();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            m_windowCreated.Set();
        }

        #region Packages

        /// <summary>Loads, creates, sites and initializes every package of the IDE's folder.</summary>
        public void LoadPackages()
        {
            string folder = Path.GetDirectoryName(typeof(IdeForm).Assembly.Location);
            var created = new List<Package>();
            // Every package found here is created and sited at once, and no registration is read,
            // whereas Visual Studio loads a package on demand from its registration or autoload
            // entries.
            foreach (string file in Directory.GetFiles(folder, "CalteBex.*.dll").OrderBy(f => f))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    foreach (Type type in assembly.GetTypes().Where(t => typeof(Package).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        var package = (Package)Activator.CreateInstance(type);
                        m_packages.Add(package);
                        created.Add(package);
                        if (type.GetCustomAttributes(typeof(ProvideMenuResourceAttribute), true).Length > 0)
                            using (Stream vsct = assembly.GetManifestResourceStream("Menus.vsct"))
                                if (vsct != null)
                                    Commands.Load(vsct, package);
                    }
                }
                catch (Exception e)
                {
                    Output.Write("IDE", "Could not load " + Path.GetFileName(file) + ": " + e.Message);
                }
            }
            foreach (Package package in created)
                ((IVsPackage)package).SetSite(m_site);
            BuildMainMenu();
        }

        public Package FindPackage(Guid guid)
        {
            return m_packages.FirstOrDefault(p => p.GetType().GUID == guid);
        }

        void ClosePackages()
        {
            foreach (Package package in m_packages)
                ((IVsPackage)package).Close();
            m_packages.Clear();
        }

        #endregion

        #region Commands and menus

        void AddOwnCommands()
        {
            Guid shell = CommandTable.GuidSHLMainMenu, std = CommandTable.GuidVSStd97;
            int bar = CommandTable.ShellIds["IDG_VS_MM_TOOLSADDINS"];
            foreach (var menu in new[] { new { Id = "IDM_VS_MENU_FILE", Text = "&File" }, new { Id = "IDM_VS_MENU_EDIT", Text = "&Edit" },
                                         new { Id = "IDM_VS_MENU_VIEW", Text = "&View" }, new { Id = "IDM_VS_MENU_TOOLS", Text = "&Tools" },
                                         new { Id = "IDM_VS_MENU_HELP", Text = "&Help" } })
                Commands.AddOwn("Menu", shell, CommandTable.ShellIds[menu.Id], menu.Text, null, shell, bar, null);
            int file = CommandTable.ShellIds["IDM_VS_MENU_FILE"], edit = CommandTable.ShellIds["IDM_VS_MENU_EDIT"];
            int view = CommandTable.ShellIds["IDM_VS_MENU_VIEW"], tools = CommandTable.ShellIds["IDM_VS_MENU_TOOLS"];
            int help = CommandTable.ShellIds["IDM_VS_MENU_HELP"];
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.OpenProject, "&Open Solution...", "File.OpenProject", shell, file, OpenProjectCommand, Keys.Control | Keys.Shift | Keys.O);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.Exit, "E&xit", "File.Exit", shell, file, Close);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.Cut, "Cu&t", "Edit.Cut", shell, edit, () => EditCommand("Cut"), Keys.Control | Keys.X);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.Copy, "&Copy", "Edit.Copy", shell, edit, () => EditCommand("Copy"), Keys.Control | Keys.C);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.Paste, "&Paste", "Edit.Paste", shell, edit, () => EditCommand("Paste"), Keys.Control | Keys.V);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.SelectAll, "Select &All", "Edit.SelectAll", shell, edit, () => EditCommand("SelectAll"), Keys.Control | Keys.A);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.ProjectExplorer, "Solution E&xplorer", "View.SolutionExplorer", shell, view, () => m_inner.Panel1Collapsed = false, Keys.Control | Keys.Alt | Keys.L);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.OutputWindow, "&Output", "View.Output", shell, view, () => m_outer.Panel2Collapsed = false, Keys.Control | Keys.Alt | Keys.O);
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.ToolsOptions, "&Options...", "Tools.Options", shell, tools, () => ShowOptions(CommandArgument as string));
            Commands.AddOwn("Button", std, (int)VSConstants.VSStd97CmdID.About, "&About", "Help.About", shell, help, ShowAbout);
        }

        void BuildMainMenu()
        {
            m_menu.Items.Clear();
            Commands.FillMenu(m_menu.Items, CommandTable.GuidSHLMainMenu, CommandTable.ShellIds["IDG_VS_MM_TOOLSADDINS"], null);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Only a single key combination stored on a button is matched here, while Visual
            // Studio's key bindings also allow two-stroke chords.
            CommandItem command = Commands.Buttons.FirstOrDefault(c => c.Shortcut == keyData);
            if (command != null && Commands.Execute(command.Guid, command.Id))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>Asks again the status of the commands on every toolbar shown (IVsUIShell.UpdateCommandUI).</summary>
        public void UpdateCommandUI()
        {
            Ui(() =>
            {
                foreach (TabPage page in m_tabs.TabPages)
                    foreach (ToolStrip strip in page.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()).Concat(page.Controls.OfType<ToolStrip>()))
                        Commands.RefreshItems(strip.Items, strip.Tag as OleInterop.IOleCommandTarget);
            });
        }

        /// <summary>The text control that has the focus, for the Edit commands.</summary>
        public Control FocusedControl
        {
            get
            {
                Control control = ActiveControl;
                while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                    control = ((ContainerControl)control).ActiveControl;
                return control;
            }
        }

        void EditCommand(string verb)
        {
            var text = FocusedControl as TextBoxBase;
            if (text == null)
                return;
            switch (verb)
            {
                case "Cut": text.Cut(); break;
                case "Copy": text.Copy(); break;
                case "Paste": text.Paste(); break;
                default: text.SelectAll(); break;
            }
            if (verb == "Cut" || verb == "Copy")
                OnClipboardChanged();
        }

        /// <summary>Tells whoever watches the clipboard that it changed.</summary>
        public event EventHandler ClipboardChanged;

        public void OnClipboardChanged()
        {
            m_clipboardSeen = ClipboardState();
            if (ClipboardChanged != null)
                ClipboardChanged(this, EventArgs.Empty);
        }

        string m_clipboardSeen;

        /// <summary>The clipboard's formats and text; null when it cannot be read.</summary>
        static string ClipboardState()
        {
            try
            {
                IDataObject data = Clipboard.GetDataObject();
                return data == null ? "" : string.Join("|", data.GetFormats()) + (data.GetDataPresent(DataFormats.Text) ? (string)data.GetData(DataFormats.Text) : "");
            }
            catch (Exception)   // another program's data that Mono cannot read (xclip answers every format with its text)
            {
                return null;
            }
        }

        /// <summary>On each tick: a clipboard changed meanwhile by another program counts as a change.</summary>
        void WatchClipboard()
        {
            string now = ClipboardState();
            if (now != null && now != m_clipboardSeen)
                OnClipboardChanged();
        }

        void OpenProjectCommand()
        {
            string path = CommandArgument as string;
            if (string.IsNullOrEmpty(path))
            {
                using (var dialog = new OpenFileDialog { Filter = "Solutions and projects|*.sln;*.csproj;*.vbproj;*.vcproj;*.vcxproj|All files|*.*" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    path = dialog.FileName;
                }
            }
            OpenSolution(path.Trim('"'));
        }

        #endregion

        #region Tool windows

        /// <summary>Shows a tool window or document as a tab, with its toolbar above it.</summary>
        public void ShowPage(TabPage page)
        {
            Ui(() =>
            {
                if (!m_tabs.TabPages.Contains(page))
                    m_tabs.TabPages.Add(page);
                m_tabs.SelectedTab = page;
            });
        }

        public void HidePage(TabPage page)
        {
            Ui(() =>
            {
                // Mono's TabControl fails when the last page leaves while it is its container's active control.
                IContainerControl container = m_tabs.GetContainerControl();
                if (container != null && container.ActiveControl != null && page.Contains(container.ActiveControl))
                    container.ActiveControl = m_tabs;
                m_tabs.TabPages.Remove(page);
            });
        }

        #endregion

        /// <summary>The services of the IDE as a package's site sees them.</summary>
        sealed class ServiceSite : IServiceProvider, OleInterop.IServiceProvider
        {
            readonly IdeForm m_ide;

            public ServiceSite(IdeForm ide)
            {
                m_ide = ide;
            }

            public object GetService(Type serviceType)
            {
                return m_ide.GetHostService(serviceType);
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                Guid service = guidService;
                object found = m_ide.m_services.Where(s => s.Key.GUID == service).Select(s => s.Value).FirstOrDefault();
                // riid is not consulted: the pointer returned is the found object's IUnknown,
                // whereas Visual Studio's QueryService returns the interface that riid asks for.
                ppvObject = found == null ? IntPtr.Zero : System.Runtime.InteropServices.Marshal.GetIUnknownForObject(found);
                return found == null ? VSConstants.E_NOINTERFACE : VSConstants.S_OK;
            }
        }
    }
}
