/*
 * Tests the file explorer tool window through the test IDE, reaching its private tree, list and
 * background workers by reflection. A class fixture builds one temporary folder tree, with files
 * of chosen sizes and dates, and registers a file type in the classes root; both are removed when
 * the class is done. Show is the common first step: it opens the window, waits for the drive scan,
 * navigates to a folder, waits for the file scan and selects the named items. Bookmarks, column
 * layout and the splitter position are stored under one registry key, which the tests read
 * directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CalteBex.Gadgets.FileX;
using CalteBex.Ide;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>The File Explorer (003) in the stand-in IDE, on a folder tree made in the temp folder.</summary>
    public class FileExplorerTests : IClassFixture<FileExplorerTests.Folders>
    {
        /// <summary>
        /// The per-user key where the window keeps bookmarks, column settings and the splitter
        /// position; the tests open it to check what was written.
        /// </summary>
        const string FileXKey = @"Software\Microsoft\VisualStudio\8.0Exp\CalteBex\FileX";
        /// <summary>
        /// Filled in by the fixture's constructor. They are static so that the static helpers and
        /// every test instance see the same tree.
        /// </summary>
        static string Root, Alpha, Beta;

        /// <summary>
        /// root: alpha/inner (and files of 1024 and 1040 bytes), beta (no subfolders; a solution and a project), gamma/open and gamma/locked, .hidden, and the files a.cs, b,
        /// c.fxt (a type registered for the test) and .secret; the name has a space.
        /// </summary>
        public sealed class Folders : IDisposable
        {
            public Folders()
            {
                // The random suffix keeps one run's tree apart from any other under the temp
                // folder.
                Root = Path.Combine(Path.GetTempPath(), "FileX tests " + Guid.NewGuid().ToString("N").Substring(0, 8));
                Alpha = Path.Combine(Root, "alpha");
                Beta = Path.Combine(Root, "beta");
                Directory.CreateDirectory(Path.Combine(Alpha, "inner"));
                Directory.CreateDirectory(Path.Combine(Root, "gamma", "open", "sub"));
                Directory.CreateDirectory(Path.Combine(Root, "gamma", "locked", "sub"));
                Directory.CreateDirectory(Path.Combine(Root, ".hidden", "sub"));
                Directory.CreateDirectory(Beta);
                // The sizes sit on either side of the unit change: 1024 prints as bytes while 1040
                // prints in KB, and b's 1536 shows as 1.5 KB. The fixed dates give known times and
                // a known date order.
                WriteFile(Path.Combine(Alpha, "k1024"), 1024, DateTime.Now);
                WriteFile(Path.Combine(Alpha, "k1040"), 1040, DateTime.Now);
                WriteFile(Path.Combine(Root, "a.cs"), 10, new DateTime(2021, 1, 15, 9, 30, 0));
                WriteFile(Path.Combine(Root, "b"), 1536, new DateTime(2019, 12, 1, 8, 0, 0));
                WriteFile(Path.Combine(Root, "c.fxt"), 900, new DateTime(2020, 2, 1, 17, 45, 0));
                WriteFile(Path.Combine(Root, ".secret"), 5, DateTime.Now);
                // A minimal project with one compile item and a solution that names it, enough for
                // the IDE to open both.
                File.WriteAllText(Path.Combine(Beta, "Demo.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><Compile Include=\"Demo.cs\" /></ItemGroup></Project>");
                File.WriteAllText(Path.Combine(Beta, "Demo.sln"), "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Demo\", \"Demo.csproj\", \"{11111111-2222-3333-4444-555555555555}\"\nEndProject\n");
                // The extension points to a type whose default value is its display name; that
                // name is what the Type column shows.
                using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(".fxt"))
                    ext.SetValue("", "FileX.TestFile");
                using (RegistryKey type = Registry.ClassesRoot.CreateSubKey("FileX.TestFile"))
                    type.SetValue("", "FileX test file");
            }

            public void Dispose()
            {
                Directory.Delete(Root, true);
                // With false, a key that is already gone does not throw.
                Registry.ClassesRoot.DeleteSubKeyTree(".fxt", false);
                Registry.ClassesRoot.DeleteSubKeyTree("FileX.TestFile", false);
            }
        }

        static void WriteFile(string path, int size, DateTime modified)
        {
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTime(path, modified);
        }

        /// <summary>
        /// Each property looks up the live object on every access, so the tests see a new window
        /// after the old one was closed.
        /// </summary>
        static FileXPackage Package { get { return TestIde.Ide.Packages.OfType<FileXPackage>().First(); } }
        static FileXToolWindow Pane { get { return (FileXToolWindow)Package.FindToolWindow(typeof(FileXToolWindow), 0, false); } }
        static FileXControl View { get { return (FileXControl)Pane.Window; } }
        /// <summary>
        /// Reads a private instance field of the current control by name. A renamed field makes
        /// these tests fail when they run, not when they compile.
        /// </summary>
        static T Field<T>(string name) { return (T)typeof(FileXControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View); }
        static TreeView Tree { get { return Field<TreeView>("m_directoryTree"); } }
        static ListView List { get { return Field<ListView>("m_fileView"); } }
        /// <summary>
        /// The toolbar sits on the tool frame's page, which is reached by unwrapping the COM proxy
        /// of the pane's frame.
        /// </summary>
        static ToolStrip Toolbar { get { return ((ToolFrame)ComProxy.Unwrap(Pane.Frame)).Page.Controls.OfType<ToolStrip>().First(); } }
        static string[] Names { get { return TestIde.Ui(() => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()); } }

        static ToolStripItem Button(string text)
        {
            // Only available items count, and a name with no matching item gives null.
            return TestIde.Ui(() => Toolbar.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text && i.Available));
        }

        /// <summary>Raises a control's event through its protected On... method, as the control does for user input.</summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            // Looks up the protected method by its exact parameter type, which must be the runtime
            // type of the event args passed in.
            TestIde.Ui(() => control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e }));
        }

        /// <summary>Shows the tool window, navigates it to a folder and waits for its file list.</summary>
        static void Show(string folder, params string[] select)
        {
            TestIde.Execute("View.FileExplorer");
            // Navigation waits until a drive node exists and the drive scan has finished;
            // afterwards it waits for the target folder to be selected and for the file scan to
            // finish.
            TestIde.WaitUntil(() => Tree.Nodes.Cast<TreeNode>().Any(n => n.Tag is DriveInfo) && !Field<BackgroundWorker>("m_driveScanner").IsBusy);
            TestIde.Ui(() => View.NavigateTo(folder));
            TestIde.WaitUntil(() => View.SelectedDirectoryInfo.FullName == folder && !Field<BackgroundWorker>("m_fileScanner").IsBusy);
            // Sets the selection on every item, so items that are not named end up deselected.
            TestIde.Ui(() => { foreach (ListViewItem item in List.Items) item.Selected = select.Contains(item.Text); });
        }

        static void CloseDocuments()
        {
            // ToList copies the documents first, because each close changes the collection being
            // enumerated.
            TestIde.Ui(() => { foreach (EditorDocument document in TestIde.Ide.Documents.ToList()) document.Frame.CloseFrame(0); });
        }

        [Fact]
        public void ShowListsTheHomeFolderFirstThenTheDrives()
        {
            TestIde.Execute("View.FileExplorer");
            // Drives of unknown type or with no root directory are left out, and the tree must
            // hold exactly one node for each remaining drive after the home node.
            DriveInfo[] drives = DriveInfo.GetDrives().Where(d => d.DriveType != DriveType.Unknown && d.DriveType != DriveType.NoRootDirectory).ToArray();
            TestIde.WaitUntil(() => Tree.Nodes.Count == drives.Length + 1);
            TreeNode[] nodes = TestIde.Ui(() => Tree.Nodes.Cast<TreeNode>().ToArray());
            Assert.Equal("My Documents", nodes[0].Text);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ((DirectoryInfo)nodes[0].Tag).FullName);
            Assert.Equal(drives.Select(d => d.Name), nodes.Skip(1).Select(n => ((DriveInfo)n.Tag).Name));
            // Each drive node's text ends with the drive name in parentheses.
            Assert.All(nodes.Skip(1), n => Assert.EndsWith(" (" + ((DriveInfo)n.Tag).Name + ")", n.Text));
        }

        [Fact]
        public void ExpandingAFolderListsItsVisibleSubfoldersAndTheScanDropsEmptyExpanders()
        {
            Show(Root);
            TreeNode root = TestIde.Ui(() => Tree.SelectedNode);
            TestIde.Ui(() => root.Expand());
            // The subfolders are listed but .hidden is not. The background scan takes away beta's
            // placeholder because beta has no subfolders, while alpha keeps its ".dummy."
            // placeholder until it is expanded.
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, TestIde.Ui(() => root.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n).ToArray()));
            TestIde.WaitUntil(() => root.Nodes["beta"].Nodes.Count == 0);
            Assert.Equal(".dummy.", TestIde.Ui(() => root.Nodes["alpha"].Nodes[0].Text));
            TestIde.Ui(() => root.Nodes["alpha"].Expand());
            Assert.Equal("inner", TestIde.Ui(() => root.Nodes["alpha"].Nodes[0].Text));
        }

        [Fact]
        public void SelectingAFolderListsItsFilesWithTypeSizeTimeAndTooltip()
        {
            Show(Root);
            Assert.Equal(new[] { "a.cs", "b", "c.fxt" }, Names.OrderBy(n => n));
            ListViewItem c = TestIde.Ui(() => List.Items.Cast<ListViewItem>().First(i => i.Text == "c.fxt"));
            // The expected time uses the current culture's short date and short time pattern
            // ("g").
            string time = new DateTime(2020, 2, 1, 17, 45, 0).ToString("g");
            Assert.Equal(new[] { "c.fxt", "FileX test file", "900 Bytes", time }, TestIde.Ui(() => c.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
            // The tooltip joins type, time and size with newlines, and the Tag holds the file's
            // full path.
            Assert.Equal("Type: FileX test file\nLast Modified: " + time + "\nSize: 900 Bytes", c.ToolTipText);
            Assert.Equal(Path.Combine(Root, "c.fxt"), c.Tag);
            string[] b = TestIde.Ui(() => List.Items.Cast<ListViewItem>().First(i => i.Text == "b").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
            // A file without an extension is typed "File", and its 1536 bytes show as 1.5 KB.
            Assert.Equal("File", b[1]);
            Assert.Equal("1.5 KB", b[2]);

            // another folder selected while the last scan's result waits: the list has only the new folder's files
            TestIde.Ui(() => { View.NavigateTo(Alpha); Thread.Sleep(500); View.NavigateTo(Root); });
            TestIde.WaitUntil(() => !Field<BackgroundWorker>("m_fileScanner").IsBusy);
            Assert.Equal(new[] { "a.cs", "b", "c.fxt" }, Names.OrderBy(n => n));
        }

        [DllImport("libc")] static extern int chmod(string path, int mode);
        [DllImport("libc")] static extern int geteuid();
        [DllImport("libc")] static extern int seteuid(int uid);

        [Fact]
        public void AFolderThatCannotBeReadIsScannedWithoutAnError()
        {
            // Permission bits of 0 take every access away from locked.
            string folder = Path.Combine(Root, "gamma"), locked = Path.Combine(folder, "locked");
            chmod(locked, 0);
            bool root = geteuid() == 0;
            Show(folder);
            // Errors posted before the scan are cleared, so the final check sees only those raised
            // while expanding and listing.
            TestIde.Ui(() => TestIde.PostErrors.Clear());
            try
            {
                if (root)
                    seteuid(65534);                                    // root reads every folder; nobody cannot read this one
                TreeNode node = TestIde.Ui(() => Tree.SelectedNode);
                TestIde.Ui(() => node.Expand());                        // the scan counts the subfolders of open and locked
                TestIde.WaitUntil(() => !Field<BackgroundWorker>("m_directoryScanner").IsBusy);
                TestIde.Ui(() => Tree.SelectedNode = node.Nodes["locked"]);
                TestIde.WaitUntil(() => !Field<BackgroundWorker>("m_fileScanner").IsBusy);
            }
            finally
            {
                if (root)
                    seteuid(0);
                // The finally block restores the user id and the folder's permissions even when a
                // wait times out, so the fixture can delete the tree.
                chmod(locked, 0x1ED);
            }
            // No error is posted for the unreadable folder, and it lists no files.
            Assert.Empty(TestIde.Ui(() => TestIde.PostErrors.ToArray()));
            Assert.Empty(Names);
        }

        [Fact]
        public void ColumnsSortBothWaysSizeByBytesAndTimeByDate()
        {
            Show(Root);
            // The first direction is not assumed; it is read from which file comes first. Sizes of
            // 10, 900 and 1536 bytes give a.cs, c.fxt, b in ascending order.
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(2));
            string[] bySize = Names;
            bool ascending = bySize[0] == "a.cs";
            Assert.Equal(ascending ? new[] { "a.cs", "c.fxt", "b" } : new[] { "b", "c.fxt", "a.cs" }, bySize);
            // A second click on the same column reverses the order.
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(2));
            Assert.Equal(bySize.AsEnumerable().Reverse(), Names);
            // A new column keeps the current direction, so after the reversal the time column
            // sorts opposite to the first size sort. Ascending by date is b (2019), c.fxt (2020),
            // a.cs (2021). The name column then follows the same rule.
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(3));
            Assert.Equal(!ascending ? new[] { "b", "c.fxt", "a.cs" } : new[] { "a.cs", "c.fxt", "b" }, Names);
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(0));
            Assert.Equal(!ascending ? new[] { "a.cs", "b", "c.fxt" } : new[] { "c.fxt", "b", "a.cs" }, Names);

            // In alpha, the two files print in different units, so ascending by bytes must put
            // k1024 first whichever direction the utility reports.
            Show(Alpha);                                                // "1024 Bytes" and "1.02 KB"
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(2));
            string[] bytes = { "k1024", "k1040" };
            Assert.Equal(Field<ListViewUtility>("m_listViewUtility").Ascending ? bytes : bytes.AsEnumerable().Reverse().ToArray(), Names);
        }

        [Fact]
        public void ViewButtonsSwitchTheViewAndLatchTheCurrentOne()
        {
            Show(Root);
            foreach (var view in new[] { new { Text = "List", View = System.Windows.Forms.View.List }, new { Text = "Icons", View = System.Windows.Forms.View.LargeIcon },
                                         new { Text = "Details", View = System.Windows.Forms.View.Details } })
            {
                // Each button sets the list's view mode and must leave only itself checked among
                // the toolbar buttons.
                TestIde.Ui(() => Button(view.Text).PerformClick());
                Assert.Equal(view.View, TestIde.Ui(() => List.View));
                Assert.Equal(new[] { view.Text }, TestIde.Ui(() => Toolbar.Items.OfType<ToolStripButton>().Where(i => i.Checked).Select(i => i.Text).ToArray()));
            }
        }

        [Fact]
        public void DoubleClickOrEnterOpensFilesSolutionsAndProjects()
        {
            SolutionImpl before = TestIde.Ide.Solution;
            try
            {
                Show(Root, "a.cs");
                // A left double click with an item selected opens it as a document. Enter on a
                // solution opens it with its project, and Enter on a project opens it as the
                // solution without opening any of its files.
                Raise(List, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
                Assert.Equal(Path.Combine(Root, "a.cs"), TestIde.Ide.ActiveDocument.FullName);
                Show(Beta, "Demo.sln");
                Raise(List, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(Path.Combine(Beta, "Demo.sln"), TestIde.Ide.Solution.FullName);
                Assert.Equal(Path.Combine(Beta, "Demo.csproj"), TestIde.Ide.Solution.Projects.Single().FullName);
                Show(Beta, "Demo.csproj");
                Raise(List, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal(Path.Combine(Beta, "Demo.csproj"), TestIde.Ide.Solution.FullName);
                Assert.Equal("Demo.cs", TestIde.Ide.Solution.Projects.Single().Items.Single().Name);
                Assert.DoesNotContain(TestIde.Ide.Documents, d => d.FullName.StartsWith(Beta));
            }
            finally
            {
                // The earlier solution is reopened. When there was none, the Solution property is
                // cleared by reflection and the solution tree is emptied.
                CloseDocuments();
                if (before != null)
                    TestIde.Ide.OpenSolution(before.FullName);
                else
                    TestIde.Ui(() => { typeof(IdeForm).GetProperty("Solution").SetValue(TestIde.Ide, null); TestIde.Ide.SolutionTree.Nodes.Clear(); });
            }
        }

        [Fact]
        public void OpenAsTextOpensEverySelectedFile()
        {
            Show(Root, "b", "c.fxt");
            try
            {
                // Both selected files open: b, which has no extension, and c.fxt, which has the
                // registered type.
                TestIde.Ui(() => Button("Open as Text").PerformClick());
                Assert.Equal(new[] { "b", "c.fxt" }, TestIde.Ide.Documents.Select(d => d.Name).OrderBy(n => n));
            }
            finally
            {
                CloseDocuments();
            }
        }

        [Fact]
        public void DraggingFilesOutGivesFileDropDataWithTheirPaths()
        {
            Show(Root, "a.cs", "c.fxt");
            object dropped = null;
            DragDropEffects allowed = DragDropEffects.None;
            bool ended = false;
            // DragEnter on the list records the data and the allowed effects. QueryContinueDrag
            // then cancels once data has been seen, so the drag loop ends without a real drop.
            DragEventHandler enter = (s, e) => { dropped = e.Data.GetData(DataFormats.FileDrop); allowed = e.AllowedEffect; };
            QueryContinueDragEventHandler query = (s, e) => { if (dropped != null) e.Action = DragAction.Cancel; };
            // The cursor starts over the tree and is moved over the list only after the drag has
            // begun, so the list gets a DragEnter.
            TestIde.Ui(() => { Cursor.Position = Tree.PointToScreen(new Point(5, 5)); List.DragEnter += enter; View.QueryContinueDrag += query; });
            try
            {
                // The drag runs its own message loop until the drop target has seen the data.
                TestIde.Post(() => { List.GetType().GetMethod("OnItemDrag", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(List, new object[] { new ItemDragEventArgs(MouseButtons.Left, List.SelectedItems[0]) }); ended = true; });
                // Gives the posted drag time to start before the cursor moves.
                Thread.Sleep(300);
                TestIde.Ui(() => Cursor.Position = List.PointToScreen(new Point(List.Width / 2, List.Height / 2)));
                TestIde.WaitUntil(() => ended);
            }
            finally
            {
                TestIde.Ui(() => { List.DragEnter -= enter; View.QueryContinueDrag -= query; });
            }
            // The data holds the full path of every selected item, and the drag offers Copy.
            Assert.Equal(new[] { Path.Combine(Root, "a.cs"), Path.Combine(Root, "c.fxt") }, ((string[])dropped).OrderBy(p => p));
            Assert.Equal(DragDropEffects.Copy, allowed);
        }

        [Fact]
        public void BookmarksAreAddedByNameNavigateAndAreRemoved()
        {
            // The unique name keeps this bookmark apart from any other value in the shared key.
            string name = "FileX test " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Show(Alpha);
            TestIde.Post(() => Button("Add Bookmark").PerformClick());
            Form prompt = TestIde.WaitForDialog(f => f.Text == "Add Bookmark");
            TextBox box = TestIde.Ui(() => prompt.Controls.OfType<TextBox>().Single());
            // The prompt proposes the folder's own name.
            Assert.Equal("alpha", TestIde.Ui(() => box.Text));
            TestIde.Ui(() => { box.Text = name; ((Button)prompt.AcceptButton).PerformClick(); });
            TestIde.WaitUntil(() => Button(name) != null);
            // Each bookmark is stored as a value named after the bookmark, holding the folder
            // path.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileXKey + @"\Bookmarks"))
                Assert.Equal(Alpha, key.GetValue(name));

            Show(Root);
            TestIde.Ui(() => Button(name).PerformClick());
            Assert.Equal(Alpha, TestIde.Ui(() => View.SelectedDirectoryInfo.FullName));

            TestIde.Post(() => Button("Add Bookmark").PerformClick());
            prompt = TestIde.WaitForDialog(f => f.Text == "Add Bookmark");
            // Cancel must store nothing, which the remove dialog's list confirms below.
            TestIde.Ui(() => { prompt.Controls.OfType<TextBox>().Single().Text = name + " cancelled"; ((Button)prompt.CancelButton).PerformClick(); });
            TestIde.WaitUntil(() => !prompt.Visible);

            string drive = Path.GetPathRoot(Root);                          // a drive root, added with no name, is named by its path
            TestIde.Ui(() => Tree.SelectedNode = Tree.Nodes.Cast<TreeNode>().First(n => n.Tag is DriveInfo && ((DriveInfo)n.Tag).Name == drive));
            TestIde.Post(() => Button("Add Bookmark").PerformClick());
            prompt = TestIde.WaitForDialog(f => f.Text == "Add Bookmark");
            // A drive root accepted with an empty name gets a bookmark named after its path.
            TestIde.Ui(() => { prompt.Controls.OfType<TextBox>().Single().Text = ""; ((Button)prompt.AcceptButton).PerformClick(); });
            TestIde.WaitUntil(() => Button(drive) != null);

            TestIde.Post(() => Button("Remove Bookmarks").PerformClick());
            Form remover = TestIde.WaitForDialog(f => f.Text == "Remove Bookmarks");
            TestIde.Ui(() =>
            {
                ListView list = remover.Controls.OfType<ListView>().Single();
                Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), i => i.Text == name + " cancelled");
                list.Items.Cast<ListViewItem>().Single(i => i.Text == name).Checked = true;
                list.Items.Cast<ListViewItem>().Single(i => i.Text == drive).Checked = true;
                ((Button)remover.AcceptButton).PerformClick();
            });
            TestIde.WaitUntil(() => Button(name) == null && Button(drive) == null);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileXKey + @"\Bookmarks", true))
            {
                // Neither bookmark nor an empty name may remain. The empty value is then deleted
                // whatever the check found, and the false means it does not throw when the value
                // is absent.
                Assert.Empty(key.GetValueNames().Intersect(new[] { name, drive, "" }));
                key.DeleteValue("", false);
            }
        }

        [Fact]
        public void RightClickOnTheFileListShowsTheContextMenuWhoseCommandsActOnTheList()
        {
            Show(Root, "c.fxt");
            TestIde.Ui(() => Button("Details").PerformClick());
            // A right click at (10, 20) must open the IDE's context menu at that point in screen
            // coordinates.
            Raise(List, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 10, 20, 0));
            var manager = (ComponentUIManagerImpl)ComProxy.Unwrap(TestIde.Ide.GetHostService(typeof(SOleComponentUIManager)));
            ContextMenuStrip menu = manager.ContextMenu;
            try
            {
                Assert.Equal(TestIde.Ui(() => List.PointToScreen(new Point(10, 20))), TestIde.Ui(() => menu.Bounds.Location));
                // The menu lists the three views, a separator and Open as Text. Details is checked
                // as the current view, Icons switches the list to large icons, and Open as Text
                // opens the selected c.fxt.
                Assert.Equal(new[] { "Details", "List", "Icons", "", "Open as Text" }, TestIde.Ui(() => menu.Items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "" : i.Text).ToArray()));
                Assert.True(TestIde.Ui(() => ((ToolStripMenuItem)menu.Items[0]).Checked));
                TestIde.Ui(() => menu.Items[2].PerformClick());
                Assert.Equal(System.Windows.Forms.View.LargeIcon, TestIde.Ui(() => List.View));
                TestIde.Ui(() => menu.Items[4].PerformClick());
                Assert.Equal(Path.Combine(Root, "c.fxt"), TestIde.Ide.ActiveDocument.FullName);
            }
            finally
            {
                // Closes the menu and puts the list back in the Details view.
                TestIde.Ui(() => { menu.Close(); Button("Details").PerformClick(); });
                CloseDocuments();
            }
        }

        [Fact]
        public void ColumnsAndSplitterAreSavedWhenTheWindowIsDisposedAndRestoredWhenCreated()
        {
            Show(Root);
            TestIde.Ui(() =>
            {
                // Closing the frame and then the package disposes the window, which writes the
                // splitter distance and the column layout to the registry; showing it again must
                // restore both.
                Field<SplitContainer>("splitContainer1").SplitterDistance = 150;
                List.Columns[1].Width = 123;
                ((ToolFrame)ComProxy.Unwrap(Pane.Frame)).Frame.CloseFrame(0);
                ((IVsPackage)Package).Close();
            });
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FileXKey))
            {
                Assert.Equal(150, key.GetValue("SplitterPosition"));
                // The column settings are stored as XML text, so the new width appears as an
                // element.
                Assert.Contains("<width>123</width>", (string)key.GetValue("ColumnSettings"));
            }
            Show(Root);
            Assert.Equal(150, TestIde.Ui(() => Field<SplitContainer>("splitContainer1").SplitterDistance));
            Assert.Equal(123, TestIde.Ui(() => List.Columns[1].Width));
        }
    }
}
