/*
 * Drives the SLOC graph through the IDE on a small solution that the constructor writes to a fresh
 * temporary folder and opens. Dispose closes the solution, hides the tool windows it finds and
 * deletes the folder. Report runs a DTE command and waits until the chart's progress bar is
 * hidden. It then flattens the ZedGraph pane into one string of title, pie slices and text
 * objects, compared with sums of the hand counts. The last two tests call Parser directly: one on
 * a file of edge cases, one on the extension lists kept in the registry and cached in static
 * ParserSettings fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalteBex.Gadgets.SLOCGraph;
using CalteBex.Ide;
using Microsoft.Win32;
using Xunit;
using ZedGraph;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>
    /// SLOC Graph (007) in the stand-in IDE, on a small solution written per test: project App (C#: Program.cs,
    /// Util\Helper.cs, notes.txt) and, in solution folder Libs, project VbLib (Module1.vb). Hand counts
    /// (code/comments/blank/total): Program.cs 3/3/3/9, Helper.cs 2/3/2/7, Module1.vb 5/2/1/8.
    /// </summary>
    public class SlocGraphTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps each test's files apart from those of other tests and
        /// runs.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "sloc-" + Guid.NewGuid().ToString("N"));

        public SlocGraphTests()
        {
            Write("App/Program.cs", "using System;\n// entry point\n/* block\n   comment */\nclass Program\n{\n    static void Main() { Console.WriteLine(\"hi\"); } // trailing\n\n}\n");
            Write("App/Util/Helper.cs", "namespace Demo\n{\n    /*\n     * helper\n     */\n    static class Helper { }\n}\n");
            Write("App/notes.txt", "just text\n");
            Write("App/App.csproj", "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>"
                + "<Reference Include=\"System\" /><Compile Include=\"Program.cs\" /><Compile Include=\"Util\\Helper.cs\" /><None Include=\"notes.txt\" />"
                + "</ItemGroup></Project>");
            Write("VbLib/Module1.vb", "' a module\nModule Module1\n\n    Sub Main()\n        ' say hi\n        Console.WriteLine(\"hi\")\n    End Sub\nEnd Module\n");
            Write("VbLib/VbLib.vbproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><Compile Include=\"Module1.vb\" /></ItemGroup></Project>");
            // NestedProjects places VbLib under the Libs solution folder, so the full report must
            // reach a project nested in a folder.
            Write("Demo.sln", "Microsoft Visual Studio Solution File, Format Version 9.00\n"
                + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{11111111-0000-0000-0000-000000000001}\"\nEndProject\n"
                + "Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\") = \"Libs\", \"Libs\", \"{11111111-0000-0000-0000-000000000002}\"\nEndProject\n"
                + "Project(\"{F184B08F-C81C-45F6-A57F-5ABD9991F28F}\") = \"VbLib\", \"VbLib\\VbLib.vbproj\", \"{11111111-0000-0000-0000-000000000003}\"\nEndProject\n"
                + "Global\n\tGlobalSection(NestedProjects) = preSolution\n\t\t{11111111-0000-0000-0000-000000000003} = {11111111-0000-0000-0000-000000000002}\n\tEndGlobalSection\nEndGlobal\n");
            TestIde.Ui(() => TestIde.Ide.OpenSolution(Path.Combine(m_dir, "Demo.sln")));
        }

        public void Dispose()
        {
            TestIde.Execute("File.CloseSolution");
            TestIde.Ui(() =>
            {
                // The pages are copied to a list first, so Hide may change the tab pages without
                // breaking the loop; only frames holding a ToolWindowControl are hidden.
                foreach (TabPage page in TestIde.Ide.Tabs.TabPages.Cast<TabPage>().Where(p => Chart(p) != null).ToList())
                    ((ToolFrame)page.Tag).Hide();
            });
            Directory.Delete(m_dir, true);
        }

        void Write(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        static ToolWindowControl Chart(TabPage page)
        {
            var frame = page.Tag as ToolFrame;
            return frame == null ? null : frame.Pane.Window as ToolWindowControl;
        }

        /// <summary>Selects a Solution Explorer node by its text (null: none).</summary>
        static void Select(string text)
        {
            TestIde.Ui(() =>
            {
                Func<TreeNodeCollection, TreeNode> find = null;
                // find is declared before it is assigned so the lambda can call itself; each node
                // maps to itself or to the first match below it, and the lazy FirstOrDefault stops
                // at the first match in depth-first order.
                find = nodes => nodes.Cast<TreeNode>().Select(n => n.Text == text ? n : find(n.Nodes)).FirstOrDefault(n => n != null);
                TestIde.Ide.SolutionTree.SelectedNode = text == null ? null : find(TestIde.Ide.SolutionTree.Nodes);
            });
        }

        /// <summary>Runs the command, waits for the scan to end and reads the chart: title, slices and texts.</summary>
        static string Report(string command)
        {
            TestIde.Execute(command);
            // The chart is read from whichever tab is selected after the command ran.
            ToolWindowControl control = TestIde.Ui(() => Chart(TestIde.Ide.Tabs.SelectedTab));
            // The progress bar hides when the scan ends; Single throws if the control holds no
            // progress bar or more than one.
            TestIde.WaitUntil(() => !control.Controls.OfType<ProgressBar>().Single().Visible);
            return TestIde.Ui(() =>
            {
                GraphPane pane = control.Controls.OfType<ZedGraphControl>().Single().GraphPane;
                // For the full report this gives the title, then "Code=10 Comments=8
                // Whitespace=6", then "Total lines: 24"; with nothing charted the last two parts
                // are empty.
                return pane.Title.Text + " | " + string.Join(" ", pane.CurveList.OfType<PieItem>().Select(p => p.Label.Text + "=" + p.Value))
                    + " | " + string.Join(" ", pane.GraphObjList.OfType<TextObj>().Select(t => t.Text));
            });
        }

        [Fact]
        public void FullReportChartsTheWholeSolutionAndEndsOnTheStatusBar()
        {
            // The solution's projects hold four files; notes.txt has no parser, so three are
            // scanned.
            const string title = "Solution Demo SLOC Report \r\n Scanned 3 of 4 solution files";
            // Sums of the three files: code 3+2+5=10, comments 3+3+2=8, blank 3+2+1=6, total
            // 9+7+8=24.
            Assert.Equal(title + " | Code=10 Comments=8 Whitespace=6 | Total lines: 24", Report("Tools.FullSLOCReport"));
            Assert.Equal(title, TestIde.Ui(() => TestIde.Ide.StatusText.Text));
            Assert.Equal("SLOC Graph", TestIde.Ui(() => TestIde.Ide.Tabs.SelectedTab.Text));
            // The second command on the same solution shows the same title; only the title is
            // compared.
            Assert.StartsWith(title, Report("View.SLOCGraph"));
        }

        [Fact]
        public void ProjectNodeReportsThatProjectOnly()
        {
            Select("App");
            // App alone: code 3+2=5, comments 3+3=6, blank 3+2=5, 9+7=16 lines, with 2 of its 3
            // files scanned.
            Assert.Equal("Project App SLOC Report \r\n Scanned 2 of 3 project files | Code=5 Comments=6 Whitespace=5 | Total lines: 16", Report("Tools.SLOCReport"));
        }

        [Fact]
        public void FileNodeReportsThatFileOrSaysNoParserKnowsIt()
        {
            Select("Module1.vb");
            Assert.Equal("SLOC Report for \r\n Module1.vb | Code=5 Comments=2 Whitespace=1 | Total lines: 8", Report("Tools.SLOCReport"));
            Select("notes.txt");
            // Without a parser the title carries the message and the chart has neither slices nor
            // texts, which leaves both parts empty.
            Assert.Equal("No code parser defined for that file extension. |  | ", Report("Tools.SLOCReport"));
        }

        [Fact]
        public void WithoutASolutionTheChartSaysThereIsNothingToScan()
        {
            // The chart is first filled from the open solution, so the later run must replace that
            // content with the empty message.
            Report("Tools.FullSLOCReport");
            TestIde.Execute("File.CloseSolution");
            Assert.Equal("No code files found to scan |  | ", Report("Tools.FullSLOCReport"));
        }

        [Fact]
        public void CStyleParserCountsBraceLinesAsBlankTrailingCommentsAsCodeAndAnOpenBlockCommentToTheEnd()
        {
            Write("edge.cs", "int a; // trailing\n};\n/* never closed\nint b;\n");
            Parser parser = Parser.CreateParser(Path.Combine(m_dir, "edge.cs"));
            int code = 0, comments = 0, blank = 0, total = 0;
            parser.OnEndCode += (f, n) => code += n;
            parser.OnEndComment += (f, n) => comments += n;
            parser.OnEndWhitespace += (f, n) => blank += n;
            parser.OnEndFile += (f, n) => total = n;
            parser.Parse();
            Assert.Equal(new[] { 1, 2, 1, 4 }, new[] { code, comments, blank, total });
        }

        [Fact]
        public void ParserListsAreStoredWithDefaultsAndAStoredListWinsVBFirst()
        {
            Assert.NotNull(TestIde.Ide);
            Type settings = typeof(Parser).Assembly.GetType("CalteBex.Gadgets.SLOCGraph.ParserSettings");
            Action forget = () =>
            {
                foreach (string field in new[] { "g_CStyleExtensions", "g_VBExtensions" })
                    settings.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            };
            Write("a.cs", "x\n");
            Write("b.vb", "x\n");
            Write("c.txt", "x\n");
            Func<string, string> pick = name => { Parser p = Parser.CreateParser(Path.Combine(m_dir, name)); return p == null ? null : p.GetType().Name; };
            // Each registry access through a key of its own, closed at once: Mono keeps a key's values per handle.
            Func<Func<RegistryKey, object>, object> reg = use => { using (RegistryKey key = CommonUtility.GetPersistenceKey("SLOCGraph")) return use(key); };
            try
            {
                // DeleteValue with false does not throw when the value is absent; with both values
                // gone the defaults apply.
                reg(k => { k.DeleteValue("CExt", false); k.DeleteValue("VBExt", false); return null; });
                forget();
                Assert.Equal(new[] { "CStyleParser", "VBStyleParser", null }, new[] { pick("a.cs"), pick("b.vb"), pick("c.txt") });
                // Once parsers have been picked, the defaults are stored back as dot-delimited
                // lists.
                Assert.Equal(".cs.cpp.h.c.java.js.rc.hpp.hxx.cxx.ctc.", reg(k => k.GetValue("CExt")));
                Assert.Equal(".vb.vbs.bas.cls.", reg(k => k.GetValue("VBExt")));

                reg(k => { k.SetValue("VBExt", ".cs.txt."); return null; });
                forget();
                // CExt still holds its default list with .cs, yet a.cs goes to VBStyleParser, so
                // the VB list is checked first; b.vb is now in neither list and gets null.
                Assert.Equal(new[] { "VBStyleParser", null, "VBStyleParser" }, new[] { pick("a.cs"), pick("b.vb"), pick("c.txt") });
            }
            finally
            {
                // Only VBExt is removed, and CExt keeps its default; the caches are cleared again
                // so later tests read the defaults.
                reg(k => { k.DeleteValue("VBExt", false); return null; });
                forget();
            }
        }
    }
}
