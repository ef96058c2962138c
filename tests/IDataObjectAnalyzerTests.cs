/*
 * Drives the analyzer's tool window inside the test IDE and checks what it lists, shows and does
 * with clipboard and drag-and-drop data. Each test shows the window by its show command and feeds
 * it data in one of three ways: an editor copy, an outside clipboard write, or a simulated drop.
 * It then reads the control's private ListView and TextBox through reflection and runs the
 * analyzer's commands by name. Every UI access goes through TestIde.Ui, and xUnit disposes each
 * test's instance so the window is hidden again between tests. The control itself survives between
 * tests, so state such as the listed data or the clip spy setting carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalteBex.Gadgets.IDataObjectAnalyzer;
using CalteBex.Ide;
using Xunit;
using OLECMDF = Microsoft.VisualStudio.OLE.Interop.OLECMDF;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>The IDataObject Analyzer (004) in the stand-in IDE: clip spy, drag and drop, save, open, generate.</summary>
    public class IDataObjectAnalyzerTests : IDisposable
    {
        /// <summary>
        /// Command set of the tool window's commands; Status queries it together with the ids
        /// below.
        /// </summary>
        static readonly Guid TWCmdSet = new Guid("C924F90C-4776-4b16-BFE2-1C87B8EE4AF6");
        /// <summary>
        /// The only two ids named here; the other data commands are checked as bare literals in the
        /// last test.
        /// </summary>
        const int SaveData = 0x103, ToggleClipSpy = 0x104;

        static MyToolWindow Pane
        {
            // Passing false for create means the pane is only looked up, so it can be null if the
            // window was never made. First throws if no analyzer package is loaded.
            get { return (MyToolWindow)TestIde.Ide.Packages.First(p => p is IDataObjectAnalyzer.IDataObjectAnalyzer).FindToolWindow(typeof(MyToolWindow), 0, false); }
        }

        /// <summary>Shows the tool window (its show command) and gives its control.</summary>
        static MyControl Show()
        {
            // Runs the show command by its name, then reads the control from the pane that command
            // created or revealed.
            TestIde.Execute("View.IDataObjectAnalyzer");
            return Pane.IDataObjectAnalyzerControl;
        }

        /// <summary>Hides the tool window again after each test, as the IDE was before.</summary>
        public void Dispose()
        {
            // Null when no test ever showed the window, so there is nothing to hide.
            MyToolWindow pane = Pane;
            if (pane != null)
                ((Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame)pane.Frame).Hide();
        }

        static T Field<T>(object o, string name)
        {
            // The field must be declared on the object's own runtime type, because private fields
            // of base classes are not found this way. A wrong name makes GetField return null and
            // the call fail.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// The two control fields the tests inspect: the format list and the value text box.
        /// </summary>
        static ListView List(MyControl c) { return Field<ListView>(c, "ListDetails"); }
        static TextBox Value(MyControl c) { return Field<TextBox>(c, "TextValue"); }
        /// <summary>
        /// Read on the UI thread, like every other access to the controls.
        /// </summary>
        static string ValueText(MyControl c) { return TestIde.Ui(() => Value(c).Text); }

        /// <summary>The list's rows as "format|type|size", the selected one marked with '*'.</summary>
        static string[] Rows(MyControl c)
        {
            // For example, a selected row for the five-character string "Hello" becomes
            // "*System.String|String|5".
            return TestIde.Ui(() => List(c).Items.Cast<ListViewItem>()
                .Select(i => (i.Selected ? "*" : "") + string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
        }

        /// <summary>Delivers a drag over a control and its drop, as the OS does.</summary>
        static void Drop(Control target, IDataObject data)
        {
            TestIde.Ui(() =>
            {
                // Allowed effects are All and the effect starts as None, so the assert below only
                // passes if the control's DragEnter handler sets the effect itself.
                var args = new DragEventArgs(data, 0, 10, 10, DragDropEffects.All, DragDropEffects.None);
                // Calls the protected handlers directly, which raises the events without any OS
                // drag loop.
                Raise(target, "OnDragEnter", args);
                Assert.Equal(DragDropEffects.All, args.Effect);
                // The same args object is reused for the drop, as a real drag carries one data
                // object through both events.
                Raise(target, "OnDragDrop", args);
            });
        }

        static void Raise(Control target, string method, EventArgs args)
        {
            // The method is found by its exact parameter type, so args must be exactly the
            // declared EventArgs subclass, such as DragEventArgs or MouseEventArgs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(target, new object[] { args });
        }

        static uint Status(int id)
        {
            string text;
            // Returns the command's OLECMDF flags; callers mask out LATCHED or ENABLED. The text
            // output is ignored.
            return TestIde.Ui(() => TestIde.Ide.Commands.QueryStatus(TWCmdSet, id, null, out text));
        }

        /// <summary>Selects text in an editor of the IDE and runs Edit.Copy.</summary>
        static void CopyInEditor(EditorDocument document, string text)
        {
            TestIde.Ui(() =>
            {
                // The document is shown and its editor focused so that Edit.Copy acts on this
                // editor's selection.
                document.Show();
                ((Control)document.Editor).Select();                // the user clicks into the editor
                // Selects the first occurrence, so copying "alpha" in "alpha beta" takes position
                // 0.
                document.Editor.Select(document.Editor.Text.IndexOf(text), text.Length);
            });
            TestIde.Execute("Edit.Copy");
        }

        static string TempFile(string name, string text)
        {
            // Fixed folder and file names, so a rerun overwrites the files of earlier runs.
            string dir = Path.Combine(Path.GetTempPath(), "ido-tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        static void Close(EditorDocument document)
        {
            // Closes without saving, so the file on disk keeps the text it was written with.
            document.Window.Close(EnvDTE.vsSaveChanges.vsSaveChangesNo);
        }

        static string MessageText(Form box)
        {
            // Reads the message box's private text field, since the box exposes no public property
            // for its message.
            return TestIde.Ui(() => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
        }

        [Fact]
        public void ShowCommandOpensTheToolWindowWithItsToolbar()
        {
            MyControl control = Show();
            TabPage page = TestIde.Ui(() => TestIde.Ide.Tabs.SelectedTab);
            Assert.Equal("IDataObject Analyzer", TestIde.Ui(() => page.Text));
            Assert.Same(page, TestIde.Ui(() => control.Parent));
            string[] buttons = TestIde.Ui(() => page.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Select(b => b.Text).ToArray());
            // Also fixes the toolbar's button order: Save Data first, which the last test relies
            // on.
            Assert.Equal(new[] { "Save Data...", "Open Data File", "Generate Handler", "Clip Spy" }, buttons);
        }

        [Fact]
        public void CopiesInTheEditorAndInAnotherProgramListTheClipboardFormats()
        {
            MyControl control = Show();
            EditorDocument doc = TestIde.Ide.OpenDocument(TempFile("copy.txt", "one Hello two"));
            try
            {
                CopyInEditor(doc, "Hello");
                // A copied string gives four rows, the first selected. Each size is 5, the length
                // of "Hello".
                Assert.Equal(new[] { "*System.String|String|5", "UnicodeText|String|5", "Text|String|5", "OEMText|String|5" }, Rows(control));
                Assert.Equal("Hello", ValueText(control));

                // The random suffix keeps an older clipboard value from satisfying the wait below.
                string text = "outside " + Guid.NewGuid().ToString("N");
                // xsel must be on the PATH; it writes its standard input to the system clipboard
                // from outside this process.
                using (var xsel = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xsel", "--clipboard --input") { UseShellExecute = false, RedirectStandardInput = true }))
                {
                    xsel.StandardInput.Write(text);
                    xsel.StandardInput.Close();
                    // Waiting for exit means the clipboard is set before polling starts.
                    xsel.WaitForExit();
                }
                // Polls for up to 3000 ms because the change reaches the control asynchronously.
                TestIde.WaitUntil(() => Value(control).Text == text, 3000);
            }
            finally
            {
                Close(doc);
            }
        }

        [Fact]
        public void ToggleClipSpyStopsAndRestartsListening()
        {
            MyControl control = Show();
            EditorDocument doc = TestIde.Ide.OpenDocument(TempFile("spy.txt", "alpha beta"));
            try
            {
                CopyInEditor(doc, "alpha");
                // The clip spy starts latched, meaning it listens.
                Assert.NotEqual(0u, Status(ToggleClipSpy) & (uint)OLECMDF.OLECMDF_LATCHED);
                TestIde.Execute("IDataObjectAnalyzer.ToggleClipSpy");
                Assert.Equal(0u, Status(ToggleClipSpy) & (uint)OLECMDF.OLECMDF_LATCHED);
                CopyInEditor(doc, "beta");
                // With listening off, copying "beta" leaves the earlier value in place.
                Assert.Equal("alpha", ValueText(control));

                TestIde.Execute("IDataObjectAnalyzer.ToggleClipSpy");
                Assert.NotEqual(0u, Status(ToggleClipSpy) & (uint)OLECMDF.OLECMDF_LATCHED);
                CopyInEditor(doc, "alpha beta");
                Assert.Equal("alpha beta", ValueText(control));
            }
            finally
            {
                // Switches listening back on directly, so a failure between the toggles cannot
                // leave later tests without the spy.
                TestIde.Ui(() => control.ListenForClipboardEvents = true);
                Close(doc);
            }
        }

        [Fact]
        public void DataDroppedOnTheListOrTheTextBoxIsListed()
        {
            MyControl control = Show();
            string file = TempFile("dropped.txt", "x");
            // Carries both a file list and a four-byte stream, as a dragged file does.
            var explorer = new DataObject();                         // what a file dragged from a file manager carries
            explorer.SetData(DataFormats.FileDrop, new[] { file });
            explorer.SetData("Preferred DropEffect", new MemoryStream(new byte[] { 1, 0, 0, 0 }));
            Drop(List(control), explorer);
            // For the array the size is its element count (1); for the stream it is its byte
            // length (4).
            Assert.Equal(new[] { "*FileDrop|String[]|1", "Preferred DropEffect|MemoryStream|4" }, Rows(control));
            // The array is shown one element per line, each followed by CRLF.
            Assert.Equal(file + "\r\n", ValueText(control));

            // Dropping on the text box works too; 14 is the length of "<b>dropped</b>".
            Drop(Value(control), new DataObject("HTML Format", "<b>dropped</b>"));
            Assert.Equal("*HTML Format|String|14", Rows(control)[0]);
            Assert.Equal("<b>dropped</b>", ValueText(control));

            Drop(List(control), new DataObject("Version", new Version(1, 2, 3, 4)));
            // Only the start is checked: the object's ToString, then Major, Minor, Build and
            // Revision lines, with possibly more after them.
            Assert.StartsWith("1.2.3.4\r\nMajor: 1\r\nMinor: 2\r\nBuild: 3\r\nRevision: 4\r\n", ValueText(control));
        }

        [Fact]
        public void BinaryDataIsShownAsAHexDump()
        {
            MyControl control = Show();
            Drop(List(control), new DataObject("Raw", System.Text.Encoding.ASCII.GetBytes("Hello, binary world!\0\u0001")));
            Assert.Equal("*Raw|Byte[]|22", Rows(control)[0]);
            // 16 bytes per row: 8-digit hex offset, three spaces, hex bytes, four spaces, then the
            // characters, with unprintable ones as '.'. The short second row holds 6 bytes (17
            // chars); padding to the full 47 adds 30 spaces plus the 4 separators, giving 34.
            Assert.Equal("00000000   48 65 6C 6C 6F 2C 20 62 69 6E 61 72 79 20 77 6F    Hello, binary wo\r\n"
                + "00000010   72 6C 64 21 00 01" + new string(' ', 34) + "rld!..\r\n", ValueText(control));
        }

        [Fact]
        public void SaveDataWritesTheSelectedFormatWhereTheUserSays()
        {
            MyControl control = Show();
            byte[] bytes = { 0, 1, 2, 254, 255 };
            // A stream is saved as its raw bytes, including 0 and 255.
            Drop(List(control), new DataObject("Raw Bytes", new MemoryStream(bytes)));
            // A unique name, so the final byte comparison cannot read a file left over from an
            // earlier run.
            string target = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ido-tests")).FullName, "saved-" + Guid.NewGuid().ToString("N") + ".bin");

            // Posted rather than executed, because the command blocks on a modal dialog while this
            // thread has to find and fill that dialog.
            TestIde.Post(() => TestIde.Ide.Dte.ExecuteCommand("IDataObjectAnalyzer.SaveData", ""));
            Form dialog = TestIde.WaitForDialog();
            TestIde.Ui(() =>
            {
                Control[] all = Descendants(dialog);
                // The plain DropDown combo box is the file-name box. The suggested name shows the
                // format's space replaced by '_' and " data.dat" appended.
                ComboBox name = all.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                Assert.Equal("Raw_Bytes data.dat", name.Text);
                name.Text = target;
                all.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            // The dialog hides once the save is done, so the file is read only after that.
            TestIde.WaitUntil(() => !dialog.Visible);
            Assert.Equal(bytes, File.ReadAllBytes(target));
            File.Delete(target);
        }

        static Control[] Descendants(Control parent)
        {
            // Recursive pre-order walk: each control comes before its own children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c))).ToArray();
        }

        [Fact]
        public void SaveDataWithNothingSelectedTellsTheUser()
        {
            MyControl control = Show();
            Drop(List(control), new DataObject("Text", "data"));
            // The drop selected the first row; clearing it exercises the empty-selection case.
            TestIde.Ui(() => List(control).SelectedItems.Clear());

            TestIde.Post(() => TestIde.Ide.Dte.ExecuteCommand("IDataObjectAnalyzer.SaveData", ""));
            Form box = TestIde.WaitForDialog();
            string text = MessageText(box);
            // Closed before asserting, so a failed assert cannot leave a modal box open for later
            // tests.
            TestIde.Ui(() => box.Close());
            Assert.Equal("You must select an item from the list first", text);
        }

        [Fact]
        public void OpenDataFileWritesTheDataToTheTempFolderAndOpensIt()
        {
            MyControl control = Show();
            Drop(List(control), new DataObject("HTML Format", "<b>open me</b>"));
            // Name rule: "IDataObject ", then the format with spaces as '_', then ".data".
            string expected = Path.Combine(Path.GetTempPath(), "IDataObject HTML_Format.data");

            TestIde.Execute("IDataObjectAnalyzer.OpenDataFile");
            EditorDocument doc = TestIde.Ide.ActiveDocument;
            // FullName is still read after closing.
            Close(doc);
            Assert.Equal(expected, doc.FullName);
            Assert.Equal("<b>open me</b>", File.ReadAllText(expected));
        }

        /// <summary>Opens a project of the given files as the solution, runs the body, and puts the former solution back.</summary>
        static void InProject(Action<string> body, params string[] files)
        {
            // Writes a minimal project that lists the files as Compile items. Generate writes the
            // files themselves later.
            string dir = Path.GetDirectoryName(TempFile("Demo.csproj", "<Project><ItemGroup>"
                + string.Concat(files.Select(f => "<Compile Include=\"" + f + "\" />")) + "</ItemGroup></Project>"));
            // The solution is put back through reflection, in the finally block, so a throwing
            // body still restores it.
            PropertyInfo solution = typeof(IdeForm).GetProperty("Solution");
            object before = solution.GetValue(TestIde.Ide);
            TestIde.Ui(() => TestIde.Ide.OpenSolution(Path.Combine(dir, "Demo.csproj")));
            try
            {
                body(dir);
            }
            finally
            {
                solution.SetValue(TestIde.Ide, before);
            }
        }

        /// <summary>Generates the handler of the selected format into a file of the solution; gives the file's new text.</summary>
        static string Generate(string path, string text)
        {
            // Written before opening, so the editor loads exactly this text.
            File.WriteAllText(path, text);
            EditorDocument doc = TestIde.Ide.OpenDocument(path);
            try
            {
                TestIde.Execute("IDataObjectAnalyzer.GenerateHandler");
                return TestIde.Ui(() => doc.Editor.Text);
            }
            finally
            {
                Close(doc);
            }
        }

        [Fact]
        public void GenerateHandlerInsertsTheTemplateAtTheEndOfTheFirstClass()
        {
            MyControl control = Show();
            Drop(List(control), new DataObject("HTML Format", "<b>x</b>"));
            InProject(dir =>
            {
                string text = Generate(Path.Combine(dir, "Handlers.cs"), "namespace Demo\r\n{\r\n    public class Handlers\r\n    {\r\n"
                    + "        string m = \"}\";\r\n        void Other() { }\r\n    }\r\n\r\n    class Second\r\n    {\r\n    }\r\n}\r\n");
                // The handler lands before the closing brace of Handlers, the first class. The "}"
                // inside the string literal is not taken as that brace, and Second is left alone.
                Assert.Equal("namespace Demo\r\n{\r\n    public class Handlers\r\n    {\r\n        string m = \"}\";\r\n        void Other() { }\r\n\r\n"
                    + "        /// <summary>\r\n        /// Reads the \"HTML Format\" format of a data object as String.\r\n        /// </summary>\r\n"
                    + "        public static String GetHTML_Format(System.Windows.Forms.IDataObject data)\r\n        {\r\n"
                    + "            return (String)data.GetData(\"HTML Format\");\r\n        }\r\n    }\r\n\r\n    class Second\r\n    {\r\n    }\r\n}\r\n", text);
            }, "Handlers.cs");
        }

        [Fact]
        public void GenerateHandlerFollowsTheLanguageOfTheDocument()
        {
            MyControl control = Show();
            InProject(dir =>
            {
                // Dropped inside the project, so the generated code is for a byte array.
                Drop(List(control), new DataObject("Raw", new byte[] { 1, 2 }));
                // A .vb document gets VB code: Byte() for the array type and Public Shared
                // Function.
                string vb = Generate(Path.Combine(dir, "Handlers.vb"), "Namespace Demo\r\n    Public Class Handlers\r\n        Sub Other()\r\n        End Sub\r\n    End Class\r\nEnd Namespace\r\n");
                Assert.Contains("        End Sub\r\n\r\n        ''' <summary>\r\n        ''' Reads the \"Raw\" format of a data object as Byte().\r\n        ''' </summary>\r\n"
                    + "        Public Shared Function GetRaw(ByVal data As System.Windows.Forms.IDataObject) As Byte()\r\n"
                    + "            Return CType(data.GetData(\"Raw\"), Byte())\r\n        End Function\r\n    End Class\r\nEnd Namespace", vb);

                // A .h document gets C++/CLI code: array<Byte>^ and "::" names, inserted into the
                // class that ends with "};".
                Assert.Contains("\t\tstatic array<Byte>^ GetRaw(System::Windows::Forms::IDataObject^ data)", Generate(Path.Combine(dir, "Handlers.h"), "namespace Demo\r\n{\r\n\tpublic ref class Handlers\r\n\t{\r\n\t};\r\n}\r\n"));

                Drop(List(control), new DataObject("Bytes", new MemoryStream(new byte[] { 1, 2 })));
                // The same header path is written over with a class that already has members.
                string cpp = Generate(Path.Combine(dir, "Handlers.h"), "namespace Demo\r\n{\r\n\tpublic ref class Handlers\r\n\t{\r\n\tpublic:\r\n\t\tvoid Other() {}\r\n\t};\r\n}\r\n");
                // For a stream, the handler returns ToArray() of the cast stream. A "public:"
                // label is written before the new member.
                Assert.Contains("\t\tvoid Other() {}\r\n\r\n\tpublic:\r\n\t\t/// <summary>\r\n"
                    + "\t\t/// Reads the bytes of the \"Bytes\" format of a data object, held as a MemoryStream^.\r\n\t\t/// </summary>\r\n"
                    + "\t\tstatic array<System::Byte>^ GetBytes(System::Windows::Forms::IDataObject^ data)\r\n\t\t{\r\n"
                    + "\t\t\tMemoryStream^ stream = safe_cast<MemoryStream^>(data->GetData(\"Bytes\"));\r\n\t\t\treturn stream->ToArray();\r\n\t\t}\r\n\t};\r\n}", cpp);
            }, "Handlers.vb", "Handlers.h");
        }

        [Fact]
        public void GenerateHandlerWithoutACodeDocumentFillsANewCSharpDocument()
        {
            MyControl control = Show();
            Drop(List(control), new DataObject("Rich Text Format", new MemoryStream(new byte[] { 1 })));
            // No code document is open, so the command makes a new C# document holding only the
            // method, with no class around it.
            TestIde.Execute("IDataObjectAnalyzer.GenerateHandler");
            EditorDocument doc = TestIde.Ide.ActiveDocument;
            string text = TestIde.Ui(() => doc.Editor.Text);
            Close(doc);
            Assert.Equal("TempDataHandler.cs", doc.Name);
            Assert.Equal("\r\n/// <summary>\r\n/// Reads the bytes of the \"Rich Text Format\" format of a data object, held as a MemoryStream.\r\n/// </summary>\r\n"
                + "public static byte[] GetRich_Text_Format(System.Windows.Forms.IDataObject data)\r\n{\r\n"
                + "    MemoryStream stream = (MemoryStream)data.GetData(\"Rich Text Format\");\r\n    return stream.ToArray();\r\n}\r\n", text);
        }

        [Fact]
        public void DataCommandsWaitForDataAndTheListHasAContextMenu()
        {
            MyControl control = Show();
            // Clears the data left by earlier tests in the same window, so the commands start with
            // no data.
            TestIde.Ui(() => typeof(MyControl).GetField("m_activeDataObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(control, null));
            // Every data command is disabled without data, while the clip spy still reports
            // latched.
            foreach (int id in new[] { SaveData, 0x105, 0x106, 0x107, 0x108, 0x109 })
                Assert.Equal(0u, Status(id) & (uint)OLECMDF.OLECMDF_ENABLED);
            Assert.NotEqual(0u, Status(ToggleClipSpy) & (uint)OLECMDF.OLECMDF_LATCHED);

            Drop(List(control), new DataObject("Text", "loaded"));
            // Item 0 is Save Data, as the toolbar-order test fixes.
            ToolStripItem save = TestIde.Ui(() => TestIde.Ide.Tabs.SelectedTab.Controls.OfType<ToolStrip>().Single().Items[0]);
            // Polled because the toolbar's enabled state may be updated later than the drop.
            TestIde.WaitUntil(() => save.Enabled);

            // A right-button mouse-up on the list opens its context menu.
            TestIde.Ui(() => Raise(List(control), "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 20, 20, 0)));
            // ToolStripManager's private static list of weak references to tool strips, used to
            // reach the menu that was just shown.
            var toolstrips = (System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ContextMenuStrip menu = TestIde.Ui(() => toolstrips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible));
            // Only enabled items are kept, so the assert checks which data commands the menu
            // offers once data is loaded.
            string[] items = TestIde.Ui(() => menu.Items.Cast<ToolStripItem>().Where(i => i.Enabled).Select(i => i.Text).ToArray());
            TestIde.Ui(() => menu.Close());
            Assert.Equal(new[] { "Save Data...", "Open Data File", "Generate Handler" }, items);
        }
    }
}
