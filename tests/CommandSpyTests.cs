using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalteBex.Gadgets.CommandSpy;
using CalteBex.Ide;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>Command Spy (001): its tool window records the commands run in the stand-in IDE.</summary>
    public class CommandSpyTests
    {
        /// <summary>
        /// Non-public instance members, for the private fields and protected methods reached by
        /// reflection below.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Ids of the six toolbar commands, in the order the toolbar shows them. Button compares
        /// them with the CommandItem.Id kept in each button's Tag.
        /// </summary>
        const int GotoBindings = 0x102, ExecCmd = 0x103, Open = 0x104, Save = 0x105, Clear = 0x106, Report = 0x107;

        static IdeForm Ide { get { return TestIde.Ide; } }
        /// <summary>
        /// First throws if the IDE did not load the Command Spy package.
        /// </summary>
        static Package SpyPackage { get { return Ide.Packages.First(p => p is CommandSpy.CommandSpy); } }
        /// <summary>
        /// With create false this gives null while the window does not exist. ColumnLayoutIsSaved
        /// relies on that after the package is closed.
        /// </summary>
        static MyToolWindow Pane { get { return (MyToolWindow)SpyPackage.FindToolWindow(typeof(MyToolWindow), 0, false); } }
        /// <summary>
        /// Pane.Frame holds the host's frame behind a COM proxy. Unwrapping gives the host's
        /// ToolFrame, whose Page is the tab that shows the window.
        /// </summary>
        static ToolFrame Frame { get { return (ToolFrame)ComProxy.Unwrap(Pane.Frame); } }
        /// <summary>
        /// Fields are looked up by their private names, so renaming CommandList or
        /// m_listViewUtility in MyControl breaks every test here.
        /// </summary>
        static ListView List { get { return (ListView)typeof(MyControl).GetField("CommandList", Private).GetValue(Pane.CommandSpyControl); } }
        static ListViewUtility Sorter { get { return (ListViewUtility)typeof(MyControl).GetField("m_listViewUtility", Private).GetValue(Pane.CommandSpyControl); } }

        /// <summary>Shows the window (View > Command Spy), sorted by name, empty when asked.</summary>
        static void Show(bool clear = true)
        {
            TestIde.Execute("View.CommandSpy");
            // Sorting is forced to column 0 ascending before Clear, so row order is by name
            // whatever an earlier test left.
            TestIde.Ui(() => { Sorter.SortColumnIndex = 0; Sorter.Ascending = true; });
            if (clear)
                Press(Clear);
        }

        static ToolStripItem Button(int id)
        {
            // Single requires exactly one ToolStrip on the page. First throws if no button carries
            // the id.
            return TestIde.Ui(() => Frame.Page.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().First(i => i.Tag is CommandItem && ((CommandItem)i.Tag).Id == id));
        }

        static void Press(int id)
        {
            ToolStripItem button = Button(id);
            // The window enables and disables buttons itself (Execute needs exactly one selected
            // row), so a click on a disabled button would be lost.
            TestIde.WaitUntil(() => button.Enabled);
            TestIde.Ui(() => button.PerformClick());
        }

        /// <summary>Each row: name, count, bindings, time, icon.</summary>
        static List<string[]> Rows()
        {
            // Each row becomes its subitem texts followed by ImageIndex. Index 0 is the name, 1
            // the count, 2 the bindings, 3 the time and 4 the icon index.
            return TestIde.Ui(() => List.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).Concat(new[] { i.ImageIndex.ToString() }).ToArray()).ToList());
        }

        static string[] Row(string name)
        {
            // SingleOrDefault gives null for a command never run and throws on duplicates, so it
            // also checks that a command has only one row.
            return Rows().SingleOrDefault(r => r[0] == name);
        }

        static ToolStripMenuItem MenuItem(string menu, string item)
        {
            return TestIde.Ui(() => ((ToolStripMenuItem)Ide.MainMenu.Items.Cast<ToolStripItem>().First(i => i.Text == menu)).DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == item));
        }

        static string MessageText(Form box)
        {
            // The message box form keeps its text in a private field named msgbox_text.
            return TestIde.Ui(() => (string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
        }

        [Fact]
        public void ShowCommandOfTheGadgetsMenuOpensTheWindowWithItsToolbar()
        {
            // The Gadgets menu's caption comes from the core package's resources, read through
            // TestIde.CoreCaption.
            TestIde.Ui(() => MenuItem(TestIde.CoreCaption("GADGETS_CAPTION"), "&Command Spy").PerformClick());
            Assert.Equal("Command Spy", TestIde.Ui(() => Ide.Tabs.SelectedTab.Text));
            Assert.Same(Frame.Page, TestIde.Ui(() => Ide.Tabs.SelectedTab));
            Assert.Equal(new[] { "Go to Bindings", "Execute", "Open", "Save", "Clear", "Report Bindings" },
                TestIde.Ui(() => Frame.Page.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Select(b => b.Text).ToArray()));
        }

        [Fact]
        public void EveryCommandRunAppearsOnceWithCountBindingsTimeAndIcon()
        {
            Show();
            TestIde.Ui(() => MenuItem("&View", "&Output").PerformClick());
            // Calling ProcessCmdKey with Ctrl+A runs Edit.SelectAll as a shortcut. Its row then
            // shows the binding Global::Ctrl+A.
            TestIde.Ui(() => typeof(IdeForm).GetMethod("ProcessCmdKey", Private).Invoke(Ide, new object[] { new Message(), Keys.Control | Keys.A }));
            TestIde.Execute("View.SolutionExplorer");
            TestIde.Execute("View.CommandSpy");
            TestIde.Execute("View.CommandSpy");

            // Skip(1) drops the name and i != 2 drops the time, leaving count, bindings and icon.
            // For example, View.Output gives 1, Global::Ctrl+Alt+O, 0.
            Assert.Equal(new[] { "1", "Global::Ctrl+Alt+O", "0" }, Row("View.Output").Skip(1).Where((c, i) => i != 2));
            Assert.Equal(new[] { "1", "Global::Ctrl+A", "0" }, Row("Edit.SelectAll").Skip(1).Where((c, i) => i != 2));
            Assert.Equal("1", Row("View.SolutionExplorer")[1]);
            string[] spy = Row("View.CommandSpy");
            // Run twice and unbound: the count is 2, the bindings are empty and the icon index is
            // 2, unlike the bound rows' 0.
            Assert.Equal(new[] { "2", "", "2" }, spy.Skip(1).Where((c, i) => i != 2));
            Assert.True((DateTime.Now - DateTime.Parse(spy[3])).Duration() < TimeSpan.FromMinutes(1));
            List<string> names = Rows().Select(r => r[0]).ToList();
            // Because Show sorted column 0 ascending, the names must already be in current-culture
            // order.
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);

            // An unbound command run ten times turns critical.
            for (int i = 0; i < 8; i++)
                TestIde.Execute("View.CommandSpy");
            // The 2 earlier runs plus 8 more give 10. The picked columns are count and icon, and
            // the icon index is now 4.
            Assert.Equal(new[] { "10", "4" }, Row("View.CommandSpy").Where((c, i) => i == 1 || i == 4));
        }

        [Fact]
        public void ColumnClickSortsCountsAsNumbersAndTimesAsTimesAndReverses()
        {
            Show();
            InFolder(folder =>
            {
                // InFolder makes the folder the current directory, and Open reads
                // CommandListInfo.xml from there. The three rows are deliberately out of order.
                File.WriteAllText(Path.Combine(folder, "CommandListInfo.xml"), "<ArrayOfCommandListItemInfo>" +
                    Entry("B", 2, "9:05:00") + Entry("C", 10, "10:00:00") + Entry("A", 1, "8:00:00") + "</ArrayOfCommandListItemInfo>");
                Press(Open);
            });
            // Only the one-letter names A, B and C are kept, which drops the toolbar commands' own
            // rows such as CommandSpy.Open.
            Func<string> order = () => string.Concat(Rows().Select(r => r[0]).Where(n => n.Length == 1));
            // Invoking the protected OnColumnClick raises ColumnClick as a header click would.
            Action<int> click = column => TestIde.Ui(() => typeof(ListView).GetMethod("OnColumnClick", Private).Invoke(List, new object[] { new ColumnClickEventArgs(column) }));
            // Counts 1, 2 and 10 sort numerically to ABC. As text, "10" would come before "2",
            // giving ACB.
            click(1);
            Assert.Equal("ABC", order());
            click(1);
            Assert.Equal("CBA", order());
            // Times 8:00:00, 9:05:00 and 10:00:00 give CBA here and ABC on the next click.
            // Comparing them as text would put 10:00:00 first in either direction.
            click(3);
            Assert.Equal("CBA", order());
            click(3);
            Assert.Equal("ABC", order());
        }

        static string Entry(string name, int count, string time)
        {
            // The count is reused as CommandID. Only name, count and time matter to the
            // assertions.
            return "<CommandListItemInfo><CommandID>" + count + "</CommandID><CommandName>" + name + "</CommandName><CallCount>" + count +
                "</CallCount><Bindings /><Timestamp>" + time + "</Timestamp><CommandGuid>{00000000-0000-0000-0000-000000000001}</CommandGuid></CommandListItemInfo>";
        }

        static void InFolder(Action<string> action)
        {
            // A new folder per call, so no other test's CommandListInfo.xml is read. The finally
            // restores the current directory and deletes the folder even if the action fails.
            string folder = Path.Combine(Path.GetTempPath(), "CommandSpyTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string current = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                action(folder);
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ExecuteRunsTheSelectedCommandAgainAndNeedsOneSelected()
        {
            Show();
            TestIde.Execute("View.SolutionExplorer");
            ToolStripItem execute = Button(ExecCmd);
            // Right after Show nothing is selected, so Execute is disabled.
            TestIde.WaitUntil(() => !execute.Enabled);

            // Calling the control's method directly bypasses the disabled button. It is posted
            // because the message box it shows is modal.
            TestIde.Post(() => Pane.CommandSpyControl.ExecuteSelectedCommand());
            Form box = TestIde.WaitForDialog();
            string text = MessageText(box);
            TestIde.Ui(() => box.Close());
            Assert.Equal("Only one item may be selected.", text);

            TestIde.Ui(() => List.Items.Cast<ListViewItem>().First(i => i.Text == "View.SolutionExplorer").Selected = true);
            Press(ExecCmd);
            Assert.Equal("2", Row("View.SolutionExplorer")[1]);
            // Pressing the button records the Execute command itself. The direct call above added
            // no CommandSpy.ExecuteCommand row, so this count is 1.
            Assert.Equal("1", Row("CommandSpy.ExecuteCommand")[1]);
            // A double-click on the selected row runs it once more, taking the count from 2 to 3.
            TestIde.Ui(() => typeof(ListView).GetMethod("OnDoubleClick", Private).Invoke(List, new object[] { EventArgs.Empty }));
            Assert.Equal("3", Row("View.SolutionExplorer")[1]);
        }

        [Fact]
        public void SaveClearAndOpenGoThroughCommandListInfoXml()
        {
            Show();
            TestIde.Execute("View.SolutionExplorer");
            TestIde.Execute("View.SolutionExplorer");
            InFolder(folder =>
            {
                string file = Path.Combine(folder, "CommandListInfo.xml");
                Press(Save);
                Assert.Contains("<CommandName>View.SolutionExplorer</CommandName>", File.ReadAllText(file));
                Press(Clear);
                // Clear leaves only its own row, since the Clear command is recorded after the
                // list is emptied.
                Assert.Equal(new[] { "CommandSpy.Clear" }, Rows().Select(r => r[0]));
                Press(Open);
            });
            // Read after Open: the count of 2 and the binding come back from the file, and the
            // icon index is 0 as for a bound command.
            Assert.Equal(new[] { "View.SolutionExplorer", "2", "Global::Ctrl+Alt+L" }, Row("View.SolutionExplorer").Take(3));
            Assert.Equal("0", Row("View.SolutionExplorer")[4]);
        }

        [Fact]
        public void ReportListsBindingsInTheTempFolderAndOpensIt()
        {
            Show();
            TestIde.Execute("View.SolutionExplorer");
            Press(Report);
            // The report is written to KeyBindings.txt in the temp folder and opened as an editor
            // document. Single below fails if an earlier run left it open.
            string file = Path.Combine(Path.GetTempPath(), "KeyBindings.txt");
            EditorDocument document = TestIde.Ui(() => Ide.Documents.Single(d => d.FullName == Path.GetFullPath(file)));
            try
            {
                string[] lines = File.ReadAllLines(file);
                // Each command is followed by one tab-indented line per binding, or [unbound], and
                // then a blank line. Commands are in name order.
                Assert.Equal(new[] { "CommandSpy.Clear", "\t[unbound]", "", "View.SolutionExplorer", "\tGlobal::Ctrl+Alt+L", "" }, lines);
                Assert.Contains("\tGlobal::Ctrl+Alt+L", TestIde.Ui(() => document.Editor.Text));
                Assert.Same(document.Page, TestIde.Ui(() => Ide.Tabs.SelectedTab));

                TestIde.Execute("View.Output");                      // the open report is shown anew, unless modified
                Press(Report);
                Assert.Contains("View.Output\r\n\tGlobal::Ctrl+Alt+O", TestIde.Ui(() => document.Editor.Text));
                TestIde.Ui(() => document.Editor.AppendText("mine"));
                Press(Report);
                // Once the text is edited, a new report leaves the document as it is.
                Assert.EndsWith("mine", TestIde.Ui(() => document.Editor.Text));
            }
            finally
            {
                // Closing the frame lets the next run of this test find exactly one report
                // document.
                document.Frame.CloseFrame(0);
            }
        }

        [Fact]
        public void GotoBindingsOpensTheKeyboardOptionsAndRefreshesTheBindings()
        {
            Show();
            TestIde.Execute("View.SolutionExplorer");
            // The bindings cell is blanked so that its return proves Go to Bindings refreshed the
            // bindings.
            TestIde.Ui(() => List.Items.Cast<ListViewItem>().First(i => i.Text == "View.SolutionExplorer").SubItems[2].Text = "");
            ToolStripItem button = Button(GotoBindings);
            // Posted, since the Options dialog is modal and would block TestIde.Ui.
            TestIde.Post(() => button.PerformClick());
            var options = (OptionsDialog)TestIde.WaitForDialog(f => f is OptionsDialog);
            // The dialog selects its page after it appears, so Current is null at first.
            TestIde.WaitUntil(() => options.Current != null);
            Guid page = TestIde.Ui(() => options.Current.Guid);
            TestIde.Ui(() => options.Close());
            // The GotoBindings row is added only once the modal dialog has closed and the command
            // returned, so waiting for it means the refresh has run.
            TestIde.WaitUntil(() => List.Items.Cast<ListViewItem>().Any(i => i.Text == "CommandSpy.GotoBindings"));
            Assert.Equal(IdeForm.KeyboardPageGuid, page);
            Assert.Equal("Global::Ctrl+Alt+L", Row("View.SolutionExplorer")[2]);
            // Showing the options page posts Tools.Options, and the spy records that too.
            Assert.Equal("1", Row("Tools.Options")[1]);
        }

        [Fact]
        public void ColumnLayoutIsSavedWhenTheWindowIsDisposedAndRestoredWhenCreated()
        {
            // Rows are kept; only the column layout matters here.
            Show(false);
            string key = IdeForm.RegistryRoot + @"\CalteBex\CommandSpy";
            // The user's existing value is remembered so the finally can put it back or delete
            // what the test wrote.
            object saved = Registry.CurrentUser.OpenSubKey(key) == null ? null : Registry.CurrentUser.OpenSubKey(key).GetValue("ColumnSettings");
            try
            {
                TestIde.Ui(() => { List.Columns[1].Width = 77; List.Columns[3].DisplayIndex = 0; });
                // The IDE closes the package (its windows are disposed) and opens the window again.
                TestIde.Ui(() => { Frame.Frame.CloseFrame(0); ((IVsPackage)SpyPackage).Close(); });
                // Package.Close emptied the package's window table, so FindToolWindow without
                // create finds nothing.
                Assert.Null(Pane);
                Show(false);
                // Moving column 3 to display position 0 shifts the others right, giving 1, 2, 3,
                // 0.
                Assert.Equal(new[] { 1, 2, 3, 0 }, TestIde.Ui(() => List.Columns.Cast<ColumnHeader>().Select(c => c.DisplayIndex).ToArray()));
                Assert.Equal(77, TestIde.Ui(() => List.Columns[1].Width));
            }
            finally
            {
                using (RegistryKey persistence = Registry.CurrentUser.CreateSubKey(key))
                    if (saved == null)
                        persistence.DeleteValue("ColumnSettings", false);
                    else
                        persistence.SetValue("ColumnSettings", saved);
            }
        }
    }
}
