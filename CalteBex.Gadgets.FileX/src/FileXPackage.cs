using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using CalteBex.Logging;
using EnvDTE;

namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// This is the FileX package class.
    /// </summary>
    [ProvideToolWindow(typeof(FileXToolWindow),
        Style = VsDockStyle.MDI,
        MultiInstances = false
        )]
    [Guid(GuidList.guidFileXPkgString)] // our packages GUID
    [ProvideMenuResource(1000, 1)]      // my resources
    // register the Whidbey tools options location
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0Exp")]
    [ProvideLoadKey("Standard", "1.0", "RocketPack File Explorer", "CalteBex", 101)]
    public sealed class FileXPackage : Package
    {
        // This module is where we keep our images for installation only
        const int bitmapResourceID = 300;

        public FileXPackage()
        {
            // Logging is initialized from the folder holding this assembly, before anything else
            // writes to it.
            String asspath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            asspath = System.IO.Path.GetDirectoryName(asspath);
            SELogging.Initialize(asspath);
            SELogging.Write("Entering constructor for File Explorer", SELoggingPriority.Information);
        }

        /// <summary>
        /// Callback function for the ShowToolWindow command that was added in Initialize.
        /// </summary>
        void ShowToolWindow(object sender, EventArgs e)
        {
            // Find the tool window or create it if not created yet
            ToolWindowPane window = this.FindToolWindow(typeof(FileXToolWindow), 0, true);
            // FindToolWindow with create set to true should yield a window; a null window or frame
            // means creation failed, reported with resource string 109.
            if ((null == window) || (null == window.Frame))
            {
                throw new System.Runtime.InteropServices.COMException(FileXPackage.GetResourceString(109));
            }

            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        public static string GetResourceString(string resourceName)
        {
            string resourceValue;
            IVsResourceManager resourceManager = (IVsResourceManager)GetGlobalService(typeof(SVsResourceManager));
            // The package GUID selects which package's resources the shell loads the string from.
            Guid packageGuid = typeof(FileXPackage).GUID;
            int hr = resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue);
            ErrorHandler.ThrowOnFailure(hr);
            return resourceValue;
        }

        /// <summary>
        /// Numeric IDs are looked up by name in the "#&lt;id&gt;" form, so 108 becomes "#108".
        /// </summary>
        public static string GetResourceString(int resourceID)
        {
            return GetResourceString(String.Format("#{0}", resourceID));
        }


        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation
        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            SELogging.Write("Entering Initialize for File Explorer", SELoggingPriority.Information);
            // Base initialization must run first so that GetService can find shell services.
            base.Initialize();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

            // Without a menu service no commands are registered, and the window can then only be
            // opened some other way.
            if (null != mcs)
            {
                InitStaticCommandHandlers(mcs);
                InitDynamicMenuHandlers(mcs);
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Static command handlers
        ///////////////////////////////////////////////////////////////////////////////////////////
        private void InitStaticCommandHandlers(OleMenuCommandService mcs)
        {
            // tool window
            CommandID wndCmdID = new CommandID(GuidList.guidFileXCmdSet, (int)PkgCmdIDList.cmdidShowFileExplorer);
            MenuCommand wndMenuItem = new MenuCommand(new EventHandler(ShowToolWindow), wndCmdID);
            mcs.AddCommand(wndMenuItem);

            // add bookmark
            CommandID addBookmark = new CommandID(GuidList.guidFileXCmdSet, (int)PkgCmdIDList.cmdidAddBookmark);
            MenuCommand addBookmarkCmd = new MenuCommand(new EventHandler(this.OnAddBookmark), addBookmark);
            mcs.AddCommand(addBookmarkCmd);

            // remove bookmark
            CommandID removeBookmark = new CommandID(GuidList.guidFileXCmdSet, (int)PkgCmdIDList.cmdidRemoveBookmarks);
            MenuCommand removeBookmarksCmd = new MenuCommand(new EventHandler(this.OnRemoveBookmarks), removeBookmark);
            mcs.AddCommand(removeBookmarksCmd);

            // open project as text
            CommandID open_as_text_cid = new CommandID(GuidList.guidFileXCmdSet, (int)PkgCmdIDList.cmdidOpenProjAsText);
            MenuCommand open_as_text_cmd = new MenuCommand(new EventHandler(this.OnOpenAsText), open_as_text_cid);
            mcs.AddCommand(open_as_text_cmd);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Dynamic command handlers
        ///////////////////////////////////////////////////////////////////////////////////////////

        int m_dynamicTopEnd = 0; // first after the dynamically added entries

        /// <summary>
        /// Two more handlers than current bookmarks are made, leaving room to add a bookmark before
        /// any resize.
        /// </summary>
        private void InitDynamicMenuHandlers(OleMenuCommandService mcs)
        {
            int c = BookmarkManager.Count;
            ResizeDynamicMenuHandlers(mcs,c+2);
        }
        /// <summary>
        /// Handlers are appended starting at m_dynamicTopEnd, so IDs already registered are never
        /// added twice; IDs run from cmdidBookmarkStart plus the index.
        /// </summary>
        private void ResizeDynamicMenuHandlers(OleMenuCommandService mcs, int numToAdd)
        {
            // create enough handlers for the bookmarks and such
            int nb = m_dynamicTopEnd;
            // For example, with 3 bookmarks on first call nb is 0 and ne is 5, registering IDs
            // 0x310 through 0x314.
            int ne = nb + numToAdd;
            for (int i = nb; i < ne; ++i)
            {
                CommandID menuCmdID = new CommandID(GuidList.guidFileXCmdSet, (int)(PkgCmdIDList.cmdidBookmarkStart + i));
                OleMenuCommand menuItem = new OleMenuCommand(new EventHandler(this.BookmarkCommandExec), menuCmdID);
                menuItem.BeforeQueryStatus += new EventHandler(this.BookmarkCommandQueryStatus);
                mcs.AddCommand(menuItem);
            }
            // remember how many handlers we instantiated
            m_dynamicTopEnd = ne;
        }
        
        /// <summary>
        /// Open all the selected text files as text.
        /// </summary>
        private void OnOpenAsText(object sender, EventArgs e)
        {
            // retrieve the active MSDev object
            DTE dte = GetService(typeof(DTE)) as DTE;
            // Both DTE and an existing tool window are needed; if either is missing the command
            // silently does nothing.
            if (dte != null)
            {
                // get the FileX tool window
                FileXToolWindow window = FindToolWindow(typeof(FileXToolWindow), 0, false) as FileXToolWindow;
                if (window != null)
                {
                    // open the selected files as text
                    foreach (string file in window.SelectedFiles)
                        // open this bloody binary file as text
                        dte.ItemOperations.OpenFile(file, EnvDTE.Constants.vsViewKindTextView);
                }
            }
        }

        /// <summary>
        /// Remove our bookmarks
        /// </summary>
        private void OnRemoveBookmarks(object sender, EventArgs e)
        {
            FileXToolWindow window = FindToolWindow(typeof(FileXToolWindow), 0, false) as FileXToolWindow;
            if (window != null)
            {
                // show the dialog
                BookmarkRemover dlg = new BookmarkRemover();
                dlg.ShowDialog(window.Window);
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Add a bookmark
        /// </summary>
        private void OnAddBookmark(object sender, EventArgs e)
        {
            // get the FileX tool window
            FileXToolWindow window = FindToolWindow(typeof(FileXToolWindow), 0, false) as FileXToolWindow;
            if (window != null)
            {
                System.IO.DirectoryInfo selDI = window.SelectedDirectoryInfo;
                if (selDI != null)
                {
                    // make the default bookmark name be the name of the directory we are in.
                    string name = selDI.Name;
                    string path = selDI.FullName;
                    // get the user to type in a name
                    BookmarkPrompt dlg = new BookmarkPrompt();
                    dlg.BookmarkName = name;
                    System.Windows.Forms.DialogResult res = dlg.ShowDialog(window.Window);
                    // Cancelling the prompt abandons the add without touching the bookmarks.
                    if (res == System.Windows.Forms.DialogResult.OK)
                        name = dlg.BookmarkName;
                    dlg.Dispose();
                    if (res != System.Windows.Forms.DialogResult.OK) return;
                    // try to add the bookmark.
                    // adding the same path twice is an error
                    // adding the same name twice is an error
                    if (BookmarkManager.AddBookmark(name, path) &&
                        BookmarkManager.Count >= m_dynamicTopEnd
                        )
                    {
                        // create more command handlers for the new bookmarks if needed
                        OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                        if (null != mcs)
                        {
                            ResizeDynamicMenuHandlers(mcs, 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function queries the status from the "flat" array of bookmarks.
        /// We have to pre-allocate enough to cover "all" the cases
        /// </summary>
        private void BookmarkCommandQueryStatus(object sender, EventArgs e)
        {
            // Each handler maps its command ID back to a bookmark index, so handlers beyond the
            // current count are hidden rather than removed.
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                int nb = BookmarkManager.Count;
                int is_index = menuCommand.CommandID.ID - (int)PkgCmdIDList.cmdidBookmarkStart;
                // Indexes past the bookmark count, for example after removals, fall through and
                // hide the item.
                if (is_index >= 0 && is_index < nb)
                {
                    DirectoryBookmark bm = BookmarkManager.Item(is_index);
                    if (bm != DirectoryBookmark.Empty)
                    {
                        menuCommand.Text = bm.Name;
                        menuCommand.Enabled = true;
                        menuCommand.Visible = true;
                        menuCommand.Supported = true;
                        return;
                    }
                }
                menuCommand.Visible = false;
                menuCommand.Enabled = false;
                // Supported stays true even when hidden, so the shell keeps asking this handler
                // instead of disabling the slot.
                menuCommand.Supported = true;
            }
        }

        /// <summary>
        /// This function processes the click on a particular bookmark
        /// </summary>
        private void BookmarkCommandExec(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                int is_index = menuCommand.CommandID.ID - (int)PkgCmdIDList.cmdidBookmarkStart;
                // Unlike QueryStatus there is no upper bound check here, so this relies on
                // BookmarkManager.Item handling indexes past the end.
                if (is_index >= 0)
                {
                    DirectoryBookmark bm = BookmarkManager.Item(is_index);
                    if (bm != DirectoryBookmark.Empty)
                    {
                        NavigateTo(bm.Directory);
                    }
                }
            }
        }

        /// <summary>
        /// navigate to the specified directory
        /// </summary>
        /// <param name="directory">directory to navigate to</param>
        private void NavigateTo(string directory)
        {
            FileXToolWindow window = FindToolWindow(typeof(FileXToolWindow), 0, false) as FileXToolWindow;
            if (window != null)
                window.NavigateTo(directory);
        }

        #endregion
    }
}
