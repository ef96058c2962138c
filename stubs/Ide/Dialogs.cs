// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: Tools > Options and Help > About.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        /// <summary>The Environment > Keyboard page of the IDE's own.</summary>
        public static readonly Guid KeyboardPageGuid = new Guid("BAFF6A1A-0CF2-11d1-8C8D-0000F87570EE");

        /// <summary>The options dialog now open, if any.</summary>
        public OptionsDialog OpenOptions { get; private set; }

        /// <summary>Tools > Options with the pages of every ProvideOptionPage, opened on the page of that GUID.</summary>
        public void ShowOptions(string pageGuid)
        {
            // Environment > Keyboard is the IDE's only built-in page here. Visual Studio's Options
            // dialog has many built-in pages besides those of the packages.
            var pages = new List<OptionsDialog.Page> { new OptionsDialog.Page { Category = "Environment", Name = "Keyboard", Guid = KeyboardPageGuid } };
            foreach (Package package in m_packages)
                foreach (ProvideOptionPageAttribute attribute in package.GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true))
                    pages.Add(new OptionsDialog.Page
                    {
                        Category = ResourceManagerImpl.PackageString(package, "#" + attribute.CategoryResourceID) ?? attribute.CategoryName,
                        Name = ResourceManagerImpl.PackageString(package, "#" + attribute.PageNameResourceID) ?? attribute.PageName,
                        Guid = attribute.PageType.GUID,
                        DialogPage = package.HostGetDialogPage(attribute.PageType),
                    });
            Guid selected;
            Guid.TryParse(pageGuid, out selected);
            using (OpenOptions = new OptionsDialog(this, pages, selected))
                OpenOptions.ShowDialog(this);
            OpenOptions = null;
        }

        /// <summary>What Help > About lists: each package that is an IVsInstalledProduct.</summary>
        public string AboutText()
        {
            var text = new StringBuilder("CalteBex IDE" + Environment.NewLine + Environment.NewLine);
            foreach (IVsInstalledProduct product in m_packages.OfType<IVsInstalledProduct>())
            {
                string name, details, id;
                product.OfficialName(out name);
                product.ProductDetails(out details);
                product.ProductID(out id);
                text.AppendLine(name).AppendLine(details).AppendLine("Product ID: " + id).AppendLine();
            }
            return text.ToString();
        }

        void ShowAbout()
        {
            using (var form = new Form { Text = "About", Size = new Size(520, 360), StartPosition = FormStartPosition.CenterParent })
            {
                form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = AboutText(), ScrollBars = ScrollBars.Vertical });
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog(this);
            }
        }
    }

    /// <summary>The Tools > Options dialog: a tree of pages, the chosen page's view, OK and Cancel.</summary>
    public class OptionsDialog : Form
    {
        public class Page
        {
            public string Category;
            public string Name;
            public Guid Guid;
            public DialogPage DialogPage;
        }

        readonly IdeForm m_ide;
        readonly TreeView m_tree = new TreeView { Dock = DockStyle.Left, Width = 200, HideSelection = false };
        readonly Panel m_view = new Panel { Dock = DockStyle.Fill };
        readonly List<Page> m_activated = new List<Page>();
        Page m_current;

        public OptionsDialog(IdeForm ide, List<Page> pages, Guid selected)
        {
            m_ide = ide;
            Text = "Options";
            Size = new Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            ok.Click += (s, e) => Accept();
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(m_view);
            Controls.Add(m_tree);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            TreeNode select = null;
            foreach (var category in pages.GroupBy(p => p.Category))
            {
                TreeNode node = m_tree.Nodes.Add(category.Key);
                foreach (Page page in category)
                {
                    TreeNode child = node.Nodes.Add(page.Name);
                    child.Tag = page;
                    if (select == null)
                        select = child;
                }
            }
            m_tree.ExpandAll();
            m_tree.BeforeSelect += (s, e) => e.Cancel = e.Node.Tag == null || (m_current != null && m_current.DialogPage != null && !m_current.DialogPage.HostDeactivate());
            m_tree.AfterSelect += (s, e) => ShowPage((Page)e.Node.Tag);
            FormClosed += (s, e) =>
            {
                // The page's view belongs to its page, which shows it again next time: not disposed with the dialog.
                m_view.Controls.Clear();
                foreach (Page page in m_activated.Where(p => p.DialogPage != null))
                    page.DialogPage.HostClosed();
            };
            Shown += (s, e) => m_tree.SelectedNode = pages.Where(p => p.Guid == selected).Select(p => FindNode(p)).FirstOrDefault() ?? select;
        }

        /// <summary>The page shown now.</summary>
        public Page Current { get { return m_current; } }

        TreeNode FindNode(Page page)
        {
            return m_tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).FirstOrDefault(n => n.Tag == page);
        }

        void ShowPage(Page page)
        {
            m_view.Controls.Clear();
            m_current = page;
            Control view = page.DialogPage == null ? KeyboardView() : page.DialogPage.HostWindow as Control;
            if (page.DialogPage != null)
            {
                if (!m_activated.Contains(page))
                    m_activated.Add(page);
                page.DialogPage.HostActivate();
            }
            if (view != null)
                m_view.Controls.Add(view);
        }

        /// <summary>Environment > Keyboard: each command with its key bindings.</summary>
        Control KeyboardView()
        {
            // The list is read-only. Visual Studio's Keyboard page also lets the user assign and
            // remove shortcuts.
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Command", 320);
            list.Columns.Add("Shortcuts", 200);
            foreach (CommandItem command in m_ide.Commands.Buttons.Where(c => !string.IsNullOrEmpty(c.Name)))
                list.Items.Add(new ListViewItem(new[] { command.Name, string.Join(", ", command.Bindings) }));
            return list;
        }

        /// <summary>OK: every page shown is applied, then the dialog closes.</summary>
        public void Accept()
        {
            if (m_current != null && m_current.DialogPage != null && !m_current.DialogPage.HostDeactivate())
                return;
            foreach (Page page in m_activated)
                page.DialogPage.HostApply(DialogPage.ApplyKind.Apply);
            DialogResult = DialogResult.OK;
        }
    }
}
