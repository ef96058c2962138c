/*
 * Shows a file explorer in the Visual Studio shell: a tree of drives and directories and a list of
 * the files in the selected directory. OnCreateControl builds the tree: it adds the documents
 * folder at once, then a background worker adds one node per drive through progress reports.
 * Expanding a node replaces its dummy child with real subdirectory nodes and starts a background
 * directory scan that reconciles them. Selecting a node clears the list and starts a file scan,
 * which delivers files in batches on the UI thread. Exec and QueryStatus handle view-mode
 * commands, double-click or Enter opens files through DTE, and the layout is saved to and restored
 * from the registry.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using VsOLE = Microsoft.VisualStudio.OLE.Interop;
using Constants = Microsoft.VisualStudio.OLE.Interop.Constants;
using System.Collections.Generic;
using CalteBex.Logging;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using EnvDTE;

namespace CalteBex.Gadgets.FileX
{
    public partial class FileXControl : UserControl, IOleCommandTarget
    {
        /// <summary>
        /// Node whose children the running directory scan is for. DoBackgroundDirectoryScan sets it
        /// and DirScanner_Completed takes and clears it; null means no result is awaited, so a late
        /// completion is ignored.
        /// </summary>
        private TreeNode m_scannedNode;
        /// <summary>
        /// Sorting helper over m_fileView, driven by column clicks and by CreateDirectoryList.
        /// </summary>
        private ListViewUtility m_listViewUtility;
        /// <summary>
        /// Turns the list view's column layout into text and back, for SaveLayout and
        /// RestoreLayout.
        /// </summary>
        private ListViewSettings m_listViewSettings;
        /// <summary>
        /// Built on first use by ProjectFileRegex and SolutionFileRegex, then reused.
        /// </summary>
        private Regex m_reProjectExtension;
        private Regex m_reSolutionExtension;

        #region Exec command handling
        /// <summary>
        /// Acts only on commands in the FileX command group. The three view-mode commands switch
        /// the list view and return 0. Refresh, unknown ids and commands from any other group all
        /// return OLECMDERR_E_NOTSUPPORTED.
        /// </summary>
        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup == GuidList.guidFileXCmdSet)
            {
                int hr = 0;
                switch (nCmdID)
                {
                    case PkgCmdIDList.cmdidShowDetailView:
                        // The view-mode setters act only on true, so each command just selects its
                        // own mode.
                        ViewModeDetails = true;
                        break;
                    case PkgCmdIDList.cmdidShowIconView:
                        ViewModeIcon = true;
                        break;
                    case PkgCmdIDList.cmdidShowListView:
                        ViewModeList = true;
                        break;
                    case PkgCmdIDList.cmdidRefresh:
                        hr = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
                        break;
                    default:
                        hr = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
                        break;
                }
                return hr;
            }
            // Commands from other groups are declined with NOTSUPPORTED, whereas QueryStatus
            // answers UNKNOWNGROUP for them.
            return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
        }
        #endregion

        #region QueryStatus command handling
        /// <summary>
        /// Reports command state to the shell, for the toolbar and for the context menu that
        /// DisplayContextMenu opens with this control as target. Each known command is marked
        /// supported. A view mode is enabled, and latched when it is the current one.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup == GuidList.guidFileXCmdSet)
            {
                int hr = 0;
                // Only the first entry of prgCmds is examined, whatever cCmds says.
                uint cmd = prgCmds[0].cmdID;
                uint sts = (uint)OLECMDF.OLECMDF_SUPPORTED;
                switch (cmd)
                {
                    case PkgCmdIDList.cmdidNavTo:
                        sts |= (uint)OLECMDF.OLECMDF_ENABLED;
                        break;
                    case PkgCmdIDList.cmdidShowDetailView:
                        sts |= (uint)OLECMDF.OLECMDF_ENABLED;
                        if (ViewModeDetails)
                        {
                            sts |= (uint)OLECMDF.OLECMDF_LATCHED;
                        }
                        break;
                    case PkgCmdIDList.cmdidShowIconView:
                        sts |= (uint)OLECMDF.OLECMDF_ENABLED;
                        if (ViewModeIcon)
                        {
                            sts |= (uint)OLECMDF.OLECMDF_LATCHED;
                        }
                        break;
                    case PkgCmdIDList.cmdidShowListView:
                        sts |= (uint)OLECMDF.OLECMDF_ENABLED;
                        if (ViewModeList)
                        {
                            sts |= (uint)OLECMDF.OLECMDF_LATCHED;
                        }
                        break;
                    case PkgCmdIDList.cmdidRefresh:
                        // Refresh is enabled only for a selected node tagged with a DirectoryInfo.
                        // Drive nodes carry a DriveInfo, so Refresh stays disabled on them.
                        if (m_directoryTree.SelectedNode != null)
                        {
                            DirectoryInfo di = m_directoryTree.SelectedNode.Tag as DirectoryInfo;
                            if (di != null)
                            {
                                sts |= (uint)OLECMDF.OLECMDF_ENABLED;
                            }
                        }
                        break;
                    default:
                        hr = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
                        break;
                }
                // The supported flag is written back even for unknown ids, which also get
                // NOTSUPPORTED as the return value.
                prgCmds[0].cmdf = sts;
                return hr;
            }
            return (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
        }
        #endregion

        #region Background Directory Scanning
        /// <summary>
        /// Request a scan of a directory below the given tree node
        /// </summary>
        /// <param name="tnToScan"></param>
        private void DoBackgroundDirectoryScan(TreeNode tnToScan)
        {
            // Cleared first, so a completion of the previous scan that arrives during the wait
            // below is ignored by DirScanner_Completed.
            m_scannedNode = null;
            if (m_directoryScanner.IsBusy)
            {
                // RunWorkerAsync throws while the worker is busy. The old run is cancelled, and
                // messages are pumped until it ends so that its completion event can run on this
                // UI thread.
                m_directoryScanner.CancelAsync();
                while (m_directoryScanner.IsBusy)
                {
                    Application.DoEvents();
                }
            }
            // Null for a node tagged with neither a drive nor a directory; no scan then starts and
            // m_scannedNode stays null.
            string path = GetDirectoryNodePath(tnToScan);
            if (path != null)
            {
                m_scannedNode = tnToScan;
                m_directoryScanner.RunWorkerAsync(path);
            }
        }

        /// <summary>
        /// This is the callback that runs on the background thread to do
        /// the file system scanning.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirScanner_Scan(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It maps each visible subdirectory name to the number of
            // its own subdirectories, checking for cancellation before each entry. A missing path
            // leaves Result null. An exception from the file system, such as denied access,
            // reaches DirScanner_Completed as e.Error.
            BackgroundWorker worker = sender as BackgroundWorker;
            string dirName = e.Argument as string;
            if (dirName != null && Directory.Exists(dirName))
            {
                DirectoryInfo di = new DirectoryInfo(e.Argument.ToString());
                if (di != null)
                {
                    // Sorted by name; the keys are later matched against the tree nodes' Text.
                    SortedList<string, int> subdirList = new SortedList<string, int>(10);
                    DirectoryInfo[] subdirs = di.GetDirectories();
                    foreach(DirectoryInfo sub in subdirs )
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            e.Result = null;
                            return;
                        }
                        // Hidden and device directories are skipped, as CreateDirectoryList also
                        // does, so both ways of building the tree show the same set.
                        bool isHidden = (sub.Attributes & (FileAttributes.Hidden)) > 0;
                        bool isDevice = (sub.Attributes & (FileAttributes.Device)) > 0;
                        if (!isHidden && !isDevice)
                        {
                            // Only the count is kept, to decide whether the node gets an expander.
                            // A folder with 3 subdirectories maps to 3; one with none maps to 0.
                            string[] subs = System.IO.Directory.GetDirectories(sub.FullName);
                            subdirList.Add(sub.Name, subs.Length);
                        }
                    }
                    e.Result = subdirList;
                }
            }
        }

        /// <summary>
        /// This is a callback that runs on the main UI thread once the background
        /// file scanning thread is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DirScanner_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Resets the wait cursor that OnBeforeDirectoryExpand set.
            this.Cursor = System.Windows.Forms.Cursors.Default;
            // Cancelled or failed runs and runs superseded by a newer request leave the tree
            // untouched.
            if (e.Cancelled || e.Error != null || m_scannedNode == null)
            {
                return;
            }
            // The node is taken and the field cleared, so each result is applied once.
            TreeNode tnParent = m_scannedNode;
            m_scannedNode = null;
            SortedList<string, int> subdirList = e.Result as SortedList<string, int>;
            // A missing directory gives a null result, and the tree is left as it is.
            if (subdirList == null)
            {
                return;
            }
            // With no visible subdirectories, all children go, including a dummy, and the node
            // loses its expander.
            if (subdirList.Count==0)
            {
                tnParent.Nodes.Clear();
                return;
            }
            // First, remove any nodes for directories no longer there
            List<TreeNode> removeNodes = new List<TreeNode>();
            // Stale nodes are gathered first and removed afterwards, because the collection can't
            // change while it is being enumerated. A leftover dummy child is removed here too,
            // because it isn't a directory name.
            foreach (TreeNode child in tnParent.Nodes)
            {
                if (!subdirList.ContainsKey(child.Text))
                {
                    removeNodes.Add(child);
                }
            }
            foreach(TreeNode xnode in removeNodes)
            {
                xnode.Remove();
            }
            foreach (string name in subdirList.Keys)
            {
                // Does the node exist
                int index = tnParent.Nodes.IndexOfKey(name);
                if (index < 0)
                {
                    // No existing node - create a new one
                    string dirpath = GetDirectoryNodePath(tnParent);
                    // New directories are appended at the end of the parent's children rather than
                    // in sorted position.
                    string subpath = Path.Combine(dirpath, name);
                    DirectoryInfo di = new DirectoryInfo(subpath);
                    TreeNode newNode = new TreeNode(name);
                    newNode.Name = name;
                    newNode.Tag = di;
                    newNode.ImageKey = "FolderClosed";
                    newNode.SelectedImageKey = "FolderOpened";
                    newNode.ToolTipText = name;
                    // The dummy child gives the node an expander; its real children are built on
                    // first expand.
                    newNode.Nodes.Add(".dummy.");
                    tnParent.Nodes.Add(newNode);
                }
                else
                {
                    // Existing node just needs updated man!
                    TreeNode existing = tnParent.Nodes[index];
                    // Brings the expander in line with the scan. For example, a node with no
                    // children whose count is now 2 gets a dummy, and a node with children whose
                    // count is 0 is emptied.
                    bool subs = (subdirList[name] > 0);
                    int count = existing.Nodes.Count;
                    if (subs && count < 1)
                    {
                        existing.Nodes.Add(".dummy.");
                    }
                    if (!subs && count > 0)
                    {
                        existing.Nodes.Clear();
                    }
                }
            }
        }
        #endregion

        #region Background File Scanning
        /// <summary>
        /// Request a scan of the file listing for the given directories
        /// </summary>
        /// <param name="di"></param>
        private void DoBackgroundFileScan(DirectoryInfo di)
        {
            // Uses the same cancel-and-wait step as the directory scan, because RunWorkerAsync
            // can't start while the previous file scan runs.
            if (m_fileScanner.IsBusy)
            {
                m_fileScanner.CancelAsync();
                while (m_fileScanner.IsBusy)
                {
                    Application.DoEvents();
                }
                // The wait delivers the old scan's last batches and result, so they are cleared
                // again before the new scan fills the list.
                m_fileView.Items.Clear();
            }
            // The caller, OnAfterDirectorySelect, has already cleared the list. The DirectoryInfo
            // must be non-null, because the worker calls GetFiles on it without a check.
            m_fileScanner.RunWorkerAsync(di);
        }

        /// <summary>
        /// This is the callback that runs on the background thread to do
        /// the file system scanning.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileScanner_Scan(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. It reads all files at once, then builds list items for
            // visible files in batches of 25. Each full batch is reported as progress, and the
            // rest is left as the Result. For 60 visible files, two batches of 25 arrive through
            // FileScanner_Progress and 10 through FileScanner_Completed. For exactly 50, Result
            // stays null.
            BackgroundWorker worker = sender as BackgroundWorker;
            DirectoryInfo di = e.Argument as DirectoryInfo;
            FileInfo[] files = di.GetFiles();
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                e.Result = null;
                return;
            }
            int grouping = 0;
            // Capacity leaves room above the batch size of 25.
            List<ListViewItem> items = new List<ListViewItem>(27);
            foreach (FileInfo file in files)
            {
                bool isHidden = (file.Attributes & (FileAttributes.Hidden)) > 0;
                bool isDevice = (file.Attributes & (FileAttributes.Device)) > 0;
                if (!isHidden && !isDevice)
                {
                    ListViewItem lvi = FileInfoUtils.CreateListItemForFile(file);
                    grouping++;
                    items.Add(lvi);
                }
                // Only visible files advance the counter, so hidden files don't count toward a
                // batch.
                if (grouping == 25)
                {
                    // ToArray hands over a separate array, because items is cleared at once while
                    // the progress handler runs later on the UI thread. The percentage of 10 is
                    // not read by the handler.
                    worker.ReportProgress(10, items.ToArray());
                    items.Clear();
                    grouping = 0;
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        e.Result = null;
                        return;
                    }
                }
            }
            // If we got cancelled between batches return
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                e.Result = null;
                return;
            }
            // Stuff the remainder as the result to process in the completion callback
            if (items.Count>0)
            {
                e.Result = items.ToArray();
                items.Clear();
            }
        }

        /// <summary>
        /// This is a callback that runs on the main UI thread once the background
        /// file scanning thread is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileScanner_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread and adds the final partial batch. Cancelled or failed scans
            // add nothing, leaving the list cleared for the next scan.
            this.Cursor = System.Windows.Forms.Cursors.Default;
            if (e.Cancelled || e.Error != null)
            {
                return;
            }
            ListViewItem[] items = e.Result as ListViewItem[];
            if (items != null)
            {
                foreach (ListViewItem item in items)
                {
                    // Icon keys are assigned here on the UI thread, not in the worker. Each item's
                    // Tag is expected to be non-null, since ToString is called on it to get the
                    // key.
                    item.ImageKey = FileInfoUtils.AssociatedIconKey(item.Tag.ToString());
                }
                // BeginUpdate and EndUpdate hold off repainting until the whole batch is added.
                m_fileView.BeginUpdate();
                m_fileView.Items.AddRange(items);
                m_fileView.EndUpdate();
            }
        }

        /// <summary>
        /// This is a callback that runs on the main UI thread while the background
        /// file scanner thread is running, but after partial progress has been made.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileScanner_Progress(object sender, ProgressChangedEventArgs e)
        {
            // Applies each batch of 25 items the same way the completion handler applies the
            // remainder.
            ListViewItem[] items = e.UserState as ListViewItem[];
            if (items != null)
            {
                foreach (ListViewItem item in items)
                {
                    item.ImageKey = FileInfoUtils.AssociatedIconKey(item.Tag.ToString());
                }
                m_fileView.BeginUpdate();
                m_fileView.Items.AddRange(items);
                m_fileView.EndUpdate();
            }
        }
        #endregion

        #region Background Drive Scanning
        /// <summary>
        /// Kicks off an async drive scan
        /// </summary>
        private void DoBackgroundDriveScan()
        {
            // No busy check is made here; InitDriveList starts this scan once during creation.
            m_driveScanner.RunWorkerAsync();
        }

        /// <summary>
        /// This is the callback that runs on the background thread to do
        /// the file system scanning.
        /// </summary>
        private void DriveScanner_Scan(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and builds one node per drive, except for the Unknown and
            // NoRootDirectory types. Each node goes to DriveScanner_Progress, which adds it to the
            // tree on the UI thread.
            BackgroundWorker worker = sender as BackgroundWorker;
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType != DriveType.Unknown && di.DriveType != DriveType.NoRootDirectory)
                {
                    TreeNode newNode = new TreeNode();
                    // The DriveType value is used as the image index. It matches the m_treeImages
                    // order set in the designer, where index 3 is named Fixed and index 5 CDRom.
                    newNode.ImageIndex = newNode.SelectedImageIndex = (int)di.DriveType;
                    newNode.Text = MakeDriveLabel(di);
                    newNode.Tag = di;
                    // The root name, such as "C:\", becomes the key that other tree lookups use.
                    newNode.Name = di.RootDirectory.Name;
                    // The dummy child gives every drive an expander. For a drive that isn't ready,
                    // OnBeforeDirectoryExpand later cancels the expand.
                    newNode.Nodes.Add(".dummy.");
                    worker.ReportProgress(10, newNode);
                }
            }
        }

        /// <summary>
        /// This is a callback that runs on the main UI thread during scanning
        /// since we get progress reports.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriveScanner_Progress(object sender, ProgressChangedEventArgs e)
        {
            // Drive nodes are appended after the documents node, in the order GetDrives returned
            // them.
            TreeNode tnNext = e.UserState as TreeNode;
            if (tnNext != null)
            {
                m_directoryTree.Nodes.Add(tnNext);
            }
        }

        /// <summary>
        /// This is a callback that runs on the main UI thread once the background
        /// drive scanning thread is complete.
        /// </summary>
        private void DriveScanner_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region public API
        /// <summary>
        /// Each typed column is given the kind of value it holds, so size and modification date are
        /// not typed as plain strings. The sorting and settings helpers are created over the same
        /// list view.
        /// </summary>
        public FileXControl()
        {
            InitializeComponent();
            columnFileName.ColumnDataType = typeof(string);
            columnFileType.ColumnDataType = typeof(string);
            columnFileSize.ColumnDataType = typeof(FileSizeString);
            columnFileMode.ColumnDataType = typeof(DateTime);
            m_listViewUtility = new ListViewUtility(m_fileView);
            m_listViewSettings = new ListViewSettings(m_fileView);
        }

        /// <summary>
        /// Gets the DirectoryInfo for the selected directory or drive root.
        /// Returns null when nothing suitable is selected.
        /// </summary>
        public DirectoryInfo SelectedDirectoryInfo
        {
            // A drive node yields its root directory even when the drive isn't ready;
            // OnAfterDirectorySelect checks IsReady, but this getter doesn't.
            get
            {
                DirectoryInfo ret = null;
                TreeNode tn = m_directoryTree.SelectedNode;
                if (tn != null)
                {
                    ret = tn.Tag as DirectoryInfo;
                    // It might be a drive.
                    if (ret == null)
                    {
                        DriveInfo di = tn.Tag as DriveInfo;
                        if (di != null)
                        {
                            ret = di.RootDirectory;
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the selected file (could multiple)
        /// </summary>
        public System.Collections.IEnumerable SelectedFiles
        {
            // A lazy iterator: the selection and the existence of each file are checked only when
            // it is enumerated, so files deleted meanwhile are skipped.
            get
            {
                foreach (ListViewItem lvi in m_fileView.SelectedItems)
                {
                    string path = lvi.Tag as string;
                    if (path != null && File.Exists(path))
                    {
                        yield return path;
                    }
                }
            }
        }

        /// <summary>
        /// Attempt to make the current directory the previously
        /// selected one.
        /// </summary>
        /// <param name="directory"></param>
        public void NavigateTo(string directory)
        {
            // Finds the drive node for the path's root, then walks down, expanding nodes on the
            // way. If no node matches, the selection stays unchanged. For "C:\src\app", it finds
            // the drive node "C:\", then "src", then "app".
            TreeNode tnDrive = FindDriveNode(directory);
            if (tnDrive != null)
            {
                TreeNode tnDirectory = FindDirectoryNode(tnDrive, directory);
                if (tnDirectory != null)
                {
                    m_directoryTree.SelectedNode = tnDirectory;
                }
            }
        }
        #endregion

        #region public implementation
        /// <summary>
        /// Locate the logical drive node to search under
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private TreeNode FindDriveNode(string directory)
        {
            // Only ready drive nodes are searched, and root names are compared with a
            // case-sensitive ==, so "c:\" would not match a drive listed as "C:\". The documents
            // node carries a DirectoryInfo and is skipped.
            string root = Path.GetPathRoot(directory);
            foreach (TreeNode tn in m_directoryTree.Nodes)
            {
                DriveInfo di = tn.Tag as DriveInfo;
                if (di != null)
                {
                    if (di.IsReady)
                    {
                        if (di.RootDirectory.Name == root)
                        {
                            return tn;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Locate the directory node below the root to search under
        /// </summary>
        /// <param name="tnRoot"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        private TreeNode FindDirectoryNode(TreeNode tnRoot, string directory)
        {
            // Expand raises BeforeExpand. On a node that still holds a dummy, that handler builds
            // its real children at once, so the loop below sees actual directories. Matching
            // ignores case, and the search recurses into the first child that is an ancestor of
            // the target.
            tnRoot.Expand();
            string parentDirectoryPath = GetDirectoryNodePath(tnRoot);
            foreach (TreeNode tn in tnRoot.Nodes)
            {
                string filename = tn.Name;
                string fullpath = Path.Combine(parentDirectoryPath, filename);
                if (String.Compare(fullpath, directory, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return tn;
                } 
                else if (IsParentDirectory(fullpath, directory))
                {
                    return FindDirectoryNode(tn, directory);
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if the given item is a parent (up the hierarchy) to the whole
        /// Helper function that determines if the given item is a parent to the whole
        /// Used for expanding to programmatically expand to a specific directory location.
        /// </summary>
        /// <param name="maybeParent"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        private bool IsParentDirectory(string maybeParent, string fullPath)
        {
            // StartsWith quickly rules out unrelated paths. The walk up fullPath's ancestors,
            // which ends when GetDirectoryName returns null at the root, then rejects prefix
            // matches that are not real parents. For example, "C:\src" passes StartsWith for
            // "C:\src2\x", but no ancestor equals it, so the result is false.
            if (fullPath.StartsWith(maybeParent, StringComparison.InvariantCultureIgnoreCase))
            {
                string item = Path.GetDirectoryName(fullPath);
                while (item != null)
                {
                    if (String.Compare(maybeParent, item, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                    item = Path.GetDirectoryName(item);
                }
            }
            return false;
        }
     #endregion

    #region Overrides
        /// <summary>
        /// Initialize the UI after the control is instantiated
        /// </summary>
        protected override void OnCreateControl()
        {
            // A wait cursor is shown while the documents folder's subdirectories are read
            // synchronously. Then three default icons, keyed "-none-", ".exe" and ".ico", are
            // copied into FileInfoUtils' image lists. Those lists replace m_treeImages, which the
            // designer set as the file view's small image list.
            Cursor = Cursors.WaitCursor;
            base.OnCreateControl();
            InitDriveList();
            FileInfoUtils.SmallFileIcons.Images.Add("-none-", m_defImagesSmall.Images["-none-"]);
            FileInfoUtils.SmallFileIcons.Images.Add(".exe", m_defImagesSmall.Images[".exe"]);
            FileInfoUtils.SmallFileIcons.Images.Add(".ico", m_defImagesSmall.Images[".ico"]);
            FileInfoUtils.LargeFileIcons.Images.Add("-none-", m_defImagesLarge.Images["-none-"]);
            FileInfoUtils.LargeFileIcons.Images.Add(".exe", m_defImagesLarge.Images[".exe"]);
            FileInfoUtils.LargeFileIcons.Images.Add(".ico", m_defImagesLarge.Images[".ico"]);
            m_fileView.SmallImageList = FileInfoUtils.SmallFileIcons;
            m_fileView.LargeImageList = FileInfoUtils.LargeFileIcons;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Only hands over to the base class.
        /// </summary>
        protected override void DestroyHandle()
        {
            base.DestroyHandle();
        }

        /// <summary>
        /// Update the UI for layout and size changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // track horizontal/vertical settings
            if (Width > Height)
            {
                // A control wider than it is tall puts the tree and the file list side by side;
                // otherwise, including when width equals height, the tree sits above the list.
                if (splitContainer1.Orientation == Orientation.Horizontal)
                {
                    splitContainer1.Orientation = Orientation.Vertical;
                }
            }
            else
            {
                if (splitContainer1.Orientation == Orientation.Vertical)
                {
                    splitContainer1.Orientation = Orientation.Horizontal;
                }
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Let mnemonics through, except for the space character.
        /// </summary>
        /// <param name="charCode"></param>
        /// <returns></returns>
        protected override bool ProcessDialogChar(char charCode)
        {
            // Space always goes to the base handler. Any other character is first tried as a
            // mnemonic, and returning true stops further handling.
            if (charCode != ' ' && ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }

        /// <summary>
        /// Resize the container according to the last saved layout.
        /// </summary>
        public void RestoreLayout()
        {
            // Reads ColumnSettings and SplitterPosition from the FileX persistence key. A missing
            // SplitterPosition throws when the null is cast to int; the exception is logged as
            // expected, and the designer's splitter position stays. The column settings are
            // applied before that read, and the key is closed whatever happens.
            RegistryKey registryKey = null;
            try
            {
                registryKey = CommonUtility.GetPersistenceKey("FileX");
                string text = (string)registryKey.GetValue("ColumnSettings");
                m_listViewSettings.DeserializeColumnData(text);
                int split = (int)registryKey.GetValue("SplitterPosition");
                // Grows the control so that the saved splitter position plus 50 pixels fits. For
                // example, a saved split of 300 in a vertical layout 250 wide sets the width to
                // 350.
                if (splitContainer1.Orientation == Orientation.Vertical && splitContainer1.Width < split + 50)
                {
                    this.Width = split + 50;
                }
                else if (splitContainer1.Orientation == Orientation.Horizontal && splitContainer1.Height < split + 50)
                {
                    this.Height = split + 50;
                }
                // The saved distance is applied only when it exceeds Panel1MinSize, which the
                // designer sets to 1.
                if (split > splitContainer1.Panel1MinSize)
                {
                    splitContainer1.SplitterDistance = split;
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// Save the location of the splitter and other info in the
        /// registry so we can persist a layout of the control between
        /// instantiations.
        /// </summary>
        public void SaveLayout()
        {
            // Writes the column layout and the splitter distance to the same key that
            // RestoreLayout reads. The distance is measured along the orientation in use when
            // saving.
            RegistryKey registryKey = null;
            try
            {
                registryKey = CommonUtility.GetPersistenceKey("FileX");
                string text = m_listViewSettings.SerializeColumnData();
                registryKey.SetValue("ColumnSettings", text);
                registryKey.SetValue("SplitterPosition", splitContainer1.SplitterDistance);
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
            }
            finally
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }
    #endregion

    #region Implementation private methods and properties
        /// <summary>
        /// Clicking the current sort column flips the sort direction. Clicking another column only
        /// assigns the new index, then the list is re-sorted.
        /// </summary>
        private void m_fileView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (m_listViewUtility.SortColumnIndex == e.Column)
            {
                m_listViewUtility.Ascending = !m_listViewUtility.Ascending;
            }
            else
            {
                m_listViewUtility.SortColumnIndex = e.Column;
            }
            m_listViewUtility.SortListView();
        }

        /// <summary>
        /// Initialize the drive list
        /// </summary>
        private void InitDriveList()
        {
            // The documents folder node is added first and filled with real children at once, so
            // it has no dummy. The drive nodes follow asynchronously. If the folder path is empty
            // or the folder is missing, no documents node is added.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (documents.Length > 0 && Directory.Exists(documents))
            {
                DirectoryInfo diRoot = new DirectoryInfo(documents);
                TreeNode root = new TreeNode();
                root.ImageKey = root.SelectedImageKey = "MyDocs";
                root.Text = "My Documents";
                root.Tag = diRoot;
                root.Name = diRoot.Name;
                CreateDirectoryList(root);
                m_directoryTree.Nodes.Add(root);
            }
            DoBackgroundDriveScan();
        }

        /// <summary>
        /// Builds a drive label to look good
        /// </summary>
        /// <param name="di"></param>
        /// <returns></returns>
        private string MakeDriveLabel(DriveInfo di)
        {
            // Ready non-network drives use their volume label. Otherwise, or when the label is
            // empty, a type name that ends in a space is used. For example, a fixed drive labelled
            // "Data" at "D:\" gives "Data (D:\)", an unlabelled one gives "Local Disk  (D:\)" with
            // two spaces, and a RAM drive gives " (R:\)".
            string unittype = "";
            if (di.IsReady && di.DriveType != DriveType.Network)
            {
                unittype = di.VolumeLabel;
            }
            if (unittype == null || unittype.Length < 1)
            {
                switch (di.DriveType)
                {
                    case DriveType.CDRom: unittype = "CD/DVD "; break;
                    case DriveType.Fixed: unittype = "Local Disk "; break;
                    case DriveType.Network: unittype = "Network Drive "; break;
                    case DriveType.Removable: unittype = "Removable Drive "; break;
                    default:
                        unittype = "";
                        break;
                }
            }
            string driveletter = di.Name;
            return String.Format("{0} ({1})", unittype, driveletter);
        }

        /// <summary>
        /// Get the path of the details for a selected tree node.
        /// </summary>
        /// <param name="tnParent"></param>
        /// <returns></returns>
        private string GetDirectoryNodePath(TreeNode tnParent)
        {
            // Drive nodes give their root, even when the drive isn't ready. Directory nodes give
            // their full path, and any other tag gives null.
            string path = null;
            DriveInfo di = tnParent.Tag as DriveInfo;
            if (di != null)
            {
                path = di.RootDirectory.FullName;
            }
            else
            {
                DirectoryInfo dirInfo = tnParent.Tag as DirectoryInfo;
                if (dirInfo != null)
                {
                    path = dirInfo.FullName;
                }
            }
            return path;
        }

       /// <summary>
       /// Fixup the dummy item reentering the recursive case by
       /// replacing the dummy item with the <see cref="CreateDirectoryList"/> recursive
       /// case.
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        void OnBeforeDirectoryExpand(object sender, TreeViewCancelEventArgs e)
        {
            // A single ".dummy." child marks a node whose children were never built. For a drive
            // that isn't ready the expand is cancelled; otherwise the children are built at once.
            // The background scan then starts on every expand, so loaded nodes are refreshed too.
            // In that case the wait cursor stays until DirScanner_Completed resets it.
            TreeNode node = e.Node;
            if (node != null)
            {
                this.Cursor = Cursors.WaitCursor;
                if (node.Nodes.Count == 1 && node.Nodes[0].Text == ".dummy.")
                {
                    DriveInfo di = node.Tag as DriveInfo;
                    if (di != null && di.IsReady == false)
                    {
                        this.Cursor = Cursors.Default;
                        e.Cancel = true;
                        return;
                    }
                    CreateDirectoryList(node);
                    this.Cursor = Cursors.Default;
                }
                DoBackgroundDirectoryScan(node);
            }
        }

       /// <summary>
       /// Recursive method to build a directory tree. This method handles
       /// both the 'recursive case' when it encounters a node that needs to
       /// be recursively built as well as the termination case when there are
       /// no further sub-nodes to build.
       /// </summary>
       /// <param name="tnParent"></param>
        private void CreateDirectoryList(TreeNode tnParent)
        {
            // Replaces all children, including the dummy, with one node per visible subdirectory.
            // Each node gets a dummy whether or not it has subdirectories; the directory scan that
            // OnBeforeDirectoryExpand starts next clears the dummies of empty ones. Exceptions
            // from GetDirectories are not caught here.
            tnParent.Nodes.Clear();
            string path = GetDirectoryNodePath(tnParent);
            if (path != null)
            {
                string[] subdirs = System.IO.Directory.GetDirectories(path);
                foreach (string subdir in subdirs)
                {
                    DirectoryInfo di = new DirectoryInfo(subdir);
                    bool isHidden = (di.Attributes & (FileAttributes.Hidden)) > 0;
                    bool isDevice = (di.Attributes & (FileAttributes.Device)) > 0;
                    if (!isHidden && !isDevice)
                    {
                        TreeNode newNode = new TreeNode(di.Name);
                        newNode.Tag = di;
                        newNode.Name = di.Name;
                        newNode.ImageKey = "FolderClosed";
                        newNode.SelectedImageKey = "FolderOpened";
                        // Nodes built here show the full path as a tooltip; nodes added by
                        // DirScanner_Completed show only the name.
                        newNode.ToolTipText = subdir;
                        newNode.Nodes.Add(".dummy.");
                        tnParent.Nodes.Add(newNode);
                    }
                }
            }
            // Re-sorts the file list, not the tree.
            m_listViewUtility.SortListView();
        }

        /// <summary>
        /// Update the view to show the files on the selected directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAfterDirectorySelect(object sender, TreeViewEventArgs e)
        {
            // The list is cleared at once, so an unready drive or an untagged node leaves it
            // empty. The wait cursor set here is reset by FileScanner_Completed.
            m_fileView.Items.Clear();
            TreeNode node = e.Node;
            if (node != null)
            {
                DirectoryInfo di = node.Tag as DirectoryInfo;
                if (di == null)
                {
                    DriveInfo dri = node.Tag as DriveInfo;
                    if (dri!=null && dri.IsReady)
                    {
                        di = dri.RootDirectory;
                    }
                }
                if (di != null)
                {
                    this.Cursor = Cursors.WaitCursor;
                    DoBackgroundFileScan(di);
                }
            }
            if (ViewModeDetails)
            {
                AssureDetailHeaders();
            }
            // Asks the shell to query command state again, so QueryStatus re-evaluates Refresh for
            // the new selection.
            IVsUIShell shell = Package.GetGlobalService(typeof(SVsUIShell)) as IVsUIShell;
            if (shell!=null)
            {
                shell.UpdateCommandUI(0);
            }
        }

        /// <summary>
        /// Matches names ending, in any case, in one to four letters followed by "proj", such as
        /// "app.csproj", or in "v", one letter and "p". "notes.proj" doesn't match, because at
        /// least one letter must come before "proj".
        /// </summary>
        private Regex ProjectFileRegex
        {
            get
            {
                if (m_reProjectExtension == null)
                {
                    m_reProjectExtension = new Regex(@"\.(?:[a-z]{1,4}proj|v[a-z]p)$", RegexOptions.IgnoreCase);
                }
                return m_reProjectExtension;
            }
        }

        /// <summary>
        /// Matches names ending in ".sln", ".dsw" or ".vsw", in any case.
        /// </summary>
        private Regex SolutionFileRegex
        {
            get
            {
                if (m_reSolutionExtension == null)
                {
                    m_reSolutionExtension = new Regex(@"\.(?:sln|dsw|vsw)$", RegexOptions.IgnoreCase);
                }
                return m_reSolutionExtension;
            }
        }

        /// <summary>
        /// Double-click and the Enter key both open the selection the same way.
        /// </summary>
        private void OnFileViewDoubleClick(object sender, MouseEventArgs e)
        {
            OpenSelectedFiles();
        }

        private void OnFileViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                OpenSelectedFiles();
            }
        }

        /// <summary>
        /// Needs DTE from the control's site and does nothing without it. Only selected paths that
        /// still exist are opened. The first solution file goes through File.OpenProject and later
        /// solution files in the same selection are skipped. Every project file goes through
        /// File.OpenProject, and any other file opens with ItemOperations.OpenFile.
        /// </summary>
        private void OpenSelectedFiles()
        {
            DTE dte = this.GetService(typeof(EnvDTE.DTE)) as DTE;
            if (dte != null)
            {
                bool haveSolution = false;
                foreach (ListViewItem lvi in m_fileView.SelectedItems)
                {
                    string path = lvi.Tag as string;
                    if (path != null && File.Exists(path))
                    {
                        // Open solutions/projects - at MOST opening a single
                        // solution - the rest get treated as projects
                        if (IsSolutionFile(path))
                        {
                            if (!haveSolution) // Only one can be opened
                            {
                                // The path is quoted so that a path with spaces reaches the
                                // command as one argument.
                                dte.ExecuteCommand("File.OpenProject", "\""+path+"\"");
                                haveSolution = true;
                            }
                        }
                        else if (IsProjectFile(path))
                        {
                            dte.ExecuteCommand("File.OpenProject", "\"" + path + "\"");
                        }
                        else
                        {
                            // An empty view kind is passed.
                            dte.ItemOperations.OpenFile(path,"");
                        }
                    }
                }
            }
        }

        private bool IsSolutionFile(string filePath)
        {
            return SolutionFileRegex.IsMatch(filePath);
        }

        private bool IsProjectFile(string filePath)
        {
            return ProjectFileRegex.IsMatch(filePath);
        }

        /// <summary>
        /// Only a left-button drag starts a drop. The paths of selected files that still exist are
        /// offered as a FileDrop with only Copy allowed. Nothing starts if none of them exist.
        /// </summary>
        private void OnFileViewItemDragged(object sender, ItemDragEventArgs e)
        {
            MouseButtons btn = e.Button;
            if (btn == MouseButtons.Left)
            {
                List<string> draggedFiles = new List<string>(m_fileView.SelectedIndices.Count);
                foreach (ListViewItem lvi in m_fileView.SelectedItems)
                {
                    string path = lvi.Tag as string;
                    if (path != null && File.Exists(path))
                    {
                        draggedFiles.Add(lvi.Tag as string);
                    }
                }
                if (draggedFiles.Count > 0)
                {
                    DataObject data = new DataObject(DataFormats.FileDrop, draggedFiles.ToArray());
                    DoDragDrop(data, DragDropEffects.Copy);
                }
            }
        }
        #endregion

        #region ViewMode properites
        /// <summary>
        /// ViewMode - gets/sets the List List View Mode
        /// </summary>
        private bool ViewModeList
        {
            // Each view-mode setter acts only on true, and assigning false changes nothing; the
            // getter reports whether that mode is current.
            get { return m_fileView.View == View.List; }
            set
            {
                if (value)
                {
                    m_fileView.View = View.List;
                }
            }
        }

        /// <summary>
        /// ViewMode - gets/sets the Details List View Mode
        /// </summary>
        private bool ViewModeDetails
        {
            get { return m_fileView.View == View.Details; }
            set
            {
                if (value)
                {
                    // Columns are ensured before switching, so the details view never appears
                    // without headers.
                    AssureDetailHeaders();
                    m_fileView.View = View.Details;
                }
            }
        }

        /// <summary>
        /// ViewMode - gets/sets the Large Icon List View Mode
        /// </summary>
        private bool ViewModeIcon
        {
            get { return m_fileView.View == View.LargeIcon; }
            set
            {
                if (value)
                {
                    m_fileView.View = View.LargeIcon;
                }
            }
        }

        /// <summary>
        /// Ensure the columns are configured for the detailed view.
        /// </summary>
        private void AssureDetailHeaders()
        {
            // Adds plain headers only when fewer than two columns exist. With the four designer
            // columns present, nothing is added.
            if (m_fileView.Columns.Count < 2)
            {
                m_fileView.Columns.Add("Name", 100, HorizontalAlignment.Left);
                m_fileView.Columns.Add("Type", 100, HorizontalAlignment.Left);
                m_fileView.Columns.Add("Size", 50, HorizontalAlignment.Left);
                m_fileView.Columns.Add("Modified", 100, HorizontalAlignment.Left);
            }
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// MouseClick callback property to display the popup context menu
        /// or any other mouse related processing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFileViewClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The click position is relative to the list view, so ClientToScreen converts it
                // to screen coordinates before the menu is shown.
                Win32Interop.POINT screenPoint = new Win32Interop.POINT(e.X, e.Y);
                Win32Interop.ClientToScreen(m_fileView.Handle, ref screenPoint);
                DisplayContextMenu(screenPoint.X, screenPoint.Y);
            }
        }

        /// <summary>
        /// Pump the OLE message loop so it will display the Context Menu
        /// for us, via <see cref="IVsUIShell"/>.
        /// </summary>
        /// <param name="mouseX"></param>
        /// <param name="mouseY"></param>
        private void DisplayContextMenu(int mouseX, int mouseY)
        {
            // The shell's component UI manager shows the menu with this group GUID and id. This
            // control is passed as its command target, so QueryStatus and Exec handle its
            // commands. The coordinates are cut to short to fit POINTS, and nothing is shown if
            // the service is unavailable.
            IOleComponentUIManager uiManager = Package.GetGlobalService(typeof(SOleComponentUIManager)) as IOleComponentUIManager;
            if (uiManager != null)
            {
                uint uintFlags = 0;
                Guid refGuid = GuidList.guidFileXContextMenu;
                int identifier = 1024;
                POINTS[] points = new POINTS[1];
                points[0].x = (short)mouseX;
                points[0].y = (short)mouseY;
                uiManager.ShowContextMenu(uintFlags, ref refGuid, identifier, points, this);
            }
        }
        #endregion
    }
}
