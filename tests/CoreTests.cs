using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalteBex.Logging;
using Microsoft.Win32;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>The core package (RPCorePackage) and the core utilities, in the stand-in IDE.</summary>
    public class CoreTests
    {
        [Fact]
        public void AboutCommandShowsTheMessageBoxWithoutABrowser()
        {
            // Posted because the About box is modal; WaitForDialog then returns it while it is
            // open.
            TestIde.Post(() => TestIde.Ide.Dte.ExecuteCommand("Help.AboutCalteBexGadgets", ""));
            Form box = TestIde.WaitForDialog();
            string text = TestIde.Ui(() => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            TestIde.Ui(() => box.Close());
            Assert.Equal("Yo", text);
        }

        [Fact]
        public void HelpAboutListsTheInstalledProduct()
        {
            string about = TestIde.Ui(() => TestIde.Ide.AboutText());
            Assert.Contains("CalteBex Gadgets 1.0", about);
            Assert.Contains("Installed Packages: ", about);
            Assert.Contains("Build date: ", about);
            Assert.Contains("Product ID: CalteBex Gadgets", about);
        }

        [Fact]
        public void InitMenuHidesTheGadgetsMenuOnlyBesideTheToolsMenu()
        {
            // The package is found among those the IDE loaded, by full type name.
            IdeForm_Package core = new IdeForm_Package("CalteBex.Gadgets.RPCorePackage");
            ToolStripItem gadgets = TestIde.Ui(() => TestIde.Ide.MainMenu.Items.Cast<ToolStripItem>().First(i => i.Text == TestIde.CoreCaption("GADGETS_CAPTION")));
            core.Call("InitMenu");
            // With no top-level Tools menu, InitMenu leaves Gadgets visible.
            Assert.True(TestIde.Ui(() => gadgets.Available));

            // A top-level item with the Tools caption is added, and InitMenu then hides Gadgets.
            var tools = TestIde.Ui(() => (ToolStripItem)TestIde.Ide.MainMenu.Items.Add(TestIde.CoreCaption("TOOLS_CAPTION")));
            try
            {
                core.Call("InitMenu");
                Assert.False(TestIde.Ui(() => gadgets.Available));
            }
            finally
            {
                // The item is removed and Gadgets shown again, since other tests open the Gadgets
                // menu.
                TestIde.Ui(() => { TestIde.Ide.MainMenu.Items.Remove(tools); gadgets.Available = true; });
            }
        }

        [Fact]
        public void PersistenceKeyAndOptionsLiveUnderTheRegistryRoot()
        {
            // Reading TestIde.Ide makes the shared IDE exist before the registry helpers are used.
            Assert.NotNull(TestIde.Ide);
            using (RegistryKey key = CommonUtility.GetPersistenceKey("CoreTests"))
            {
                // The persistence key sits under the IDE's experimental registry root, followed by
                // CalteBex and the given name.
                Assert.EndsWith(@"Software\Microsoft\VisualStudio\8.0Exp\CalteBex\CoreTests", key.Name, StringComparison.OrdinalIgnoreCase);
                Assert.True(OptionsProbe.Set(key, "flag", true));
                Assert.True(OptionsProbe.Set(key, "count", 7));
                bool flag; int count; string text;
                Assert.True(OptionsProbe.Get(key, "flag", out flag) && flag);
                Assert.True(OptionsProbe.Get(key, "count", out count));
                Assert.Equal(7, count);
                // An int value read as a string gives false, as does a missing name.
                Assert.False(OptionsProbe.Get(key, "count", out text));
                Assert.False(OptionsProbe.Get(key, "missing", out count));
            }
            // An empty name gives no key, and SetOption with a null key returns false rather than
            // throwing.
            Assert.Null(CommonUtility.GetPersistenceKey(""));
            Assert.False(OptionsProbe.Set(null, "x", 1));
        }

        [Fact]
        public void LogLinesAppearInTheOutputPane()
        {
            Assert.NotNull(TestIde.Ide);
            string marker = Guid.NewGuid().ToString();
            SELogging.Write(marker, SELoggingPriority.Warning);
            // the listener's two threads may each add a pane of that name (a race of the product's own)
            TestIde.WaitUntil(() => TestIde.Ide.Output.Panes.Any(p => p.Name == "CalteBex" && p.Text.Contains(marker)));
        }

        /// <summary>Reaches OptionsPageBase's protected option getters and setters.</summary>
        abstract class OptionsProbe : OptionsPageBase
        {
            /// <summary>
            /// Being a subclass is what allows calls to the protected static helpers. The class is
            /// abstract and never instantiated.
            /// </summary>
            public static bool Set(RegistryKey key, string name, object data) { return SetOption(key, name, data); }
            public static bool Get(RegistryKey key, string name, out bool value) { return GetOption(key, name, out value); }
            public static bool Get(RegistryKey key, string name, out int value) { return GetOption(key, name, out value); }
            public static bool Get(RegistryKey key, string name, out string value) { return GetOption(key, name, out value); }
        }

        /// <summary>A package the IDE loaded, by type name.</summary>
        class IdeForm_Package
        {
            readonly object m_package;

            public IdeForm_Package(string typeName)
            {
                m_package = TestIde.Ide.Packages.First(p => p.GetType().FullName == typeName);
            }

            public void Call(string method)
            {
                // Only non-public instance methods are found, and a null argument array means the
                // method must take no parameters.
                m_package.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_package, null);
            }
        }
    }
}
