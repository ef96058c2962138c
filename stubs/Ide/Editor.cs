// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: document windows with a
// plain text editor, DTE.ItemOperations, DTE.ActiveDocument and the documents' automation objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        /// <summary>
        /// Keeps the IDE's list of open documents and gives each a tab page with a monospace text
        /// box, plus the frame, window and document objects that package code reaches through DTE
        /// and IVsWindowFrame. Opening, showing and closing run on the UI thread through Ui.
        /// </summary>
        readonly List<EditorDocument> m_documents = new List<EditorDocument>();

        public IEnumerable<EditorDocument> Documents { get { return m_documents; } }

        /// <summary>The document of the selected tab, else the one shown last.</summary>
        public EditorDocument ActiveDocument
        {
            get
            {
                return Ui(() => m_documents.FirstOrDefault(d => d.Page == m_tabs.SelectedTab)
                    ?? m_documents.LastOrDefault(d => m_tabs.TabPages.Contains(d.Page)));
            }
        }

        /// <summary>Opens a file in an editor, or shows it when it is open already (re-read from disk unless modified).</summary>
        public EditorDocument OpenDocument(string path)
        {
            return Ui(() =>
            {
                string full = Path.GetFullPath(path);
                EditorDocument document = m_documents.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase));
                if (document == null)
                    document = AddDocument(new EditorDocument(this, full, Path.GetFileName(full), File.ReadAllText(full)));
                else if (!document.Modified && File.Exists(full))
                    document.Load(File.ReadAllText(full));   // changed on disk meanwhile: shown anew
                document.Show();
                return document;
            });
        }

        /// <summary>A new document with no file behind it yet.</summary>
        public EditorDocument NewDocument(string name, string text = "")
        {
            return Ui(() =>
            {
                EditorDocument document = AddDocument(new EditorDocument(this, Path.Combine(Path.GetTempPath(), name), name, text));
                document.Show();
                return document;
            });
        }

        EditorDocument AddDocument(EditorDocument document)
        {
            m_documents.Add(document);
            OnDocumentOpened(document);
            return document;
        }

        internal void CloseDocument(EditorDocument document)
        {
            Ui(() =>
            {
                HidePage(document.Page);
                m_documents.Remove(document);
                OnDocumentClosed(document);
                document.Page.Dispose();
            });
        }

        partial void OnDocumentOpened(EditorDocument document);
        partial void OnDocumentClosed(EditorDocument document);
    }

    /// <summary>The editor control of a document.</summary>
    public class EditorTextBox : TextBox
    {
        public EditorTextBox()
        {
            Multiline = true;
            AcceptsTab = true;
            AcceptsReturn = true;
            WordWrap = false;
            HideSelection = false;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 10f);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// A middle press pastes nothing, as in Visual Studio's editor: Mono's TextBox would paste the X
        /// primary selection, and reading it empties the clipboard the IDE holds.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Middle)
                base.OnMouseDown(e);
        }
    }

    /// <summary>An open document: its tab, editor, frame and automation objects.</summary>
    public class EditorDocument
    {
        readonly IdeForm m_ide;

        public EditorDocument(IdeForm ide, string fullName, string name, string text)
        {
            m_ide = ide;
            FullName = fullName;
            Name = name;
            Editor = new EditorTextBox();
            Load(text);
            Page = new TabPage(name) { Tag = this };
            Page.Controls.Add(Editor);
            View = new TextViewImpl(ide, this);
            Frame = ComProxy.Wrap<IVsWindowFrame>(new DocumentFrame(this));
            Window = ComProxy.Wrap<Window>(new WindowImpl(this));
            Document = ComProxy.Wrap<Document>(new DocumentImpl(this));
        }

        public IdeForm Ide { get { return m_ide; } }
        public string FullName { get; private set; }
        public string Name { get; private set; }
        public EditorTextBox Editor { get; private set; }
        public TabPage Page { get; private set; }
        public TextViewImpl View { get; private set; }
        public IVsWindowFrame Frame { get; private set; }
        public Window Window { get; private set; }
        public Document Document { get; private set; }

        string m_loaded;

        /// <summary>The text differs from the text last loaded.</summary>
        public bool Modified { get { return Editor.Text != m_loaded; } }

        /// <summary>Shows the text (as read from its file) with the caret at its start.</summary>
        public void Load(string text)
        {
            Editor.Text = m_loaded = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            Editor.Select(0, 0);
        }

        /// <summary>The language service's name, by the file's extension.</summary>
        public string Language
        {
            get
            {
                switch (Path.GetExtension(FullName).ToLowerInvariant())
                {
                    case ".cs": return "CSharp";
                    case ".vb": return "Basic";
                    case ".c": case ".cpp": case ".cxx": case ".h": case ".hpp": return "C/C++";
                    case ".xml": case ".config": case ".csproj": case ".vbproj": return "XML";
                    default: return "Plain Text";
                }
            }
        }

        /// <summary>The project item of the open solution for this file, or null.</summary>
        public ProjectItemImpl ProjectItem
        {
            get
            {
                if (m_ide.Solution == null)
                    return null;
                return m_ide.Solution.Projects.SelectMany(p => p.AllItems().Concat(p.Items.Where(i => i.Nested != null).SelectMany(i => i.Nested.AllItems())))
                    .FirstOrDefault(i => i.FullPath != null && string.Equals(i.FullPath, FullName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Show()
        {
            m_ide.ShowPage(Page);
            m_ide.Ui(() => Editor.Focus());
        }

        /// <summary>The document window's frame (VSFPROPID_DocView: the text view; VSFPROPID_ExtWindowObject: the window).</summary>
        class DocumentFrame
        {
            readonly EditorDocument m_document;

            public DocumentFrame(EditorDocument document)
            {
                m_document = document;
            }

            public int Show() { m_document.Show(); return VSConstants.S_OK; }
            /// <summary>
            /// Unlike Visual Studio's ShowNoActivate, this selects the tab and focuses the editor,
            /// just as Show does.
            /// </summary>
            public int ShowNoActivate() { return Show(); }
            public int Hide() { m_document.m_ide.HidePage(m_document.Page); return VSConstants.S_OK; }
            /// <summary>
            /// The save options are ignored, so the document closes without saving or prompting,
            /// whereas Visual Studio acts on them.
            /// </summary>
            public int CloseFrame(uint grfSaveOptions) { m_document.m_ide.CloseDocument(m_document); return VSConstants.S_OK; }
            public int IsVisible() { return m_document.m_ide.Ui(() => m_document.m_ide.Tabs.TabPages.Contains(m_document.Page)) ? VSConstants.S_OK : VSConstants.S_FALSE; }

            public int GetProperty(int propid, out object pvar)
            {
                switch ((__VSFPROPID)propid)
                {
                    case __VSFPROPID.VSFPROPID_DocView: pvar = m_document.View.Object; break;
                    case __VSFPROPID.VSFPROPID_ExtWindowObject: pvar = m_document.Window; break;
                    case __VSFPROPID.VSFPROPID_Caption: pvar = m_document.Name; break;
                    case __VSFPROPID.VSFPROPID_pszMkDocument: pvar = m_document.FullName; break;
                    // Any property other than these four gives E_NOTIMPL here, where Visual
                    // Studio's frame answers many more.
                    default: pvar = null; return VSConstants.E_NOTIMPL;
                }
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Every property set is ignored here yet reports S_OK, while Visual Studio's frame
            /// stores the values it supports.
            /// </summary>
            public int SetProperty(int propid, object var) { return VSConstants.S_OK; }
        }

        /// <summary>The document window as EnvDTE.Window.</summary>
        class WindowImpl
        {
            readonly EditorDocument m_document;

            public WindowImpl(EditorDocument document)
            {
                m_document = document;
            }

            public Document Document { get { return m_document.Document; } }
            public string Caption { get { return m_document.Name; } }
            public string Kind { get { return "Document"; } }
            public string ObjectKind { get { return "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}"; } }
            public bool Visible { get { return m_document.Frame.IsVisible() == VSConstants.S_OK; } }
            public void Activate() { m_document.Show(); }
            /// <summary>
            /// SaveChanges is ignored and the document just closes, where Visual Studio saves,
            /// discards or prompts as it asks.
            /// </summary>
            public void Close(vsSaveChanges SaveChanges) { m_document.m_ide.CloseDocument(m_document); }
        }

        /// <summary>The document as EnvDTE.Document.</summary>
        class DocumentImpl
        {
            readonly EditorDocument m_document;

            public DocumentImpl(EditorDocument document)
            {
                m_document = document;
            }

            public string FullName { get { return m_document.FullName; } }
            public string Name { get { return m_document.Name; } }
            public string Path { get { return System.IO.Path.GetDirectoryName(m_document.FullName) + System.IO.Path.DirectorySeparatorChar; } }
            public string Language { get { return m_document.Language; } }
            public string Kind { get { return "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}"; } }
            public Window ActiveWindow { get { return m_document.Window; } }
            public ProjectItem ProjectItem { get { ProjectItemImpl item = m_document.ProjectItem; return item == null ? null : item.AsProjectItem; } }
            public void Activate() { m_document.Show(); }
            /// <summary>
            /// Save is ignored here too, as in WindowImpl.Close.
            /// </summary>
            public void Close(vsSaveChanges Save) { m_document.m_ide.CloseDocument(m_document); }
            /// <summary>
            /// Any ModelKind gives the TextDocument here, while in Visual Studio the kind chooses
            /// the object returned.
            /// </summary>
            public object Object(string ModelKind) { return m_document.TextDocument; }
        }

        /// <summary>The document's text as EnvDTE.TextDocument (see CodeModel.cs).</summary>
        public TextDocument TextDocument { get { return ComProxy.Wrap<TextDocument>(new TextDocumentImpl(this)); } }
    }

    public partial class DteImpl
    {
        public ItemOperations ItemOperations { get { return ComProxy.Wrap<ItemOperations>(new ItemOperationsImpl(m_ide)); } }

        public Document ActiveDocument
        {
            get
            {
                EditorDocument document = m_ide.ActiveDocument;
                return document == null ? null : document.Document;
            }
        }
    }

    /// <summary>DTE.ItemOperations: opening a file in an editor, a new file.</summary>
    public class ItemOperationsImpl
    {
        readonly IdeForm m_ide;

        public ItemOperationsImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        /// <summary>Every view kind opens the plain text editor here.</summary>
        public Window OpenFile(string FileName, string ViewKind)
        {
            return m_ide.OpenDocument(FileName).Window;
        }

        public Window NewFile(string Item, string Name, string ViewKind)
        {
            return m_ide.NewDocument(Name, ItemTemplates.Text(Item, Name)).Window;
        }
    }
}
