// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the running document table
// (SVsRunningDocumentTable). Each open document has a cookie; the sinks advised with
// AdviseRunningDocTableEvents hear OnBeforeDocumentWindowShow when a document's tab is selected
// (fFirstShow on its first showing) and OnAfterDocumentWindowHide when its tab leaves the window
// (hidden or closed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        RunningDocumentTableImpl m_runningDocuments;

        void InitRunningDocuments()
        {
            m_runningDocuments = new RunningDocumentTableImpl(this);
            AddService(typeof(SVsRunningDocumentTable), ComProxy.Wrap<IVsRunningDocumentTable>(m_runningDocuments));
            m_tabs.SelectedIndexChanged += (s, e) => m_runningDocuments.Shown(m_tabs.SelectedTab);
            m_tabs.ControlRemoved += (s, e) => m_runningDocuments.Hidden(e.Control as TabPage);
        }

        partial void OnDocumentOpened(EditorDocument document)
        {
            m_runningDocuments.Add(document);
        }

        partial void OnDocumentClosed(EditorDocument document)
        {
            m_runningDocuments.Remove(document);
        }
    }

    public class RunningDocumentTableImpl
    {
        readonly IdeForm m_ide;
        readonly Dictionary<uint, IVsRunningDocTableEvents> m_sinks = new Dictionary<uint, IVsRunningDocTableEvents>();
        readonly Dictionary<EditorDocument, uint> m_cookies = new Dictionary<EditorDocument, uint>();
        readonly HashSet<EditorDocument> m_shownOnce = new HashSet<EditorDocument>();
        readonly HashSet<EditorDocument> m_visible = new HashSet<EditorDocument>();
        uint m_lastSink, m_lastCookie;

        public RunningDocumentTableImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public int AdviseRunningDocTableEvents(IVsRunningDocTableEvents pSink, out uint pdwCookie)
        {
            pdwCookie = ++m_lastSink;
            m_sinks[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        public int UnadviseRunningDocTableEvents(uint dwCookie)
        {
            return m_sinks.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        public void Add(EditorDocument document)
        {
            m_cookies[document] = ++m_lastCookie;
        }

        public void Remove(EditorDocument document)
        {
            Hidden(document.Page);
            m_cookies.Remove(document);
            m_shownOnce.Remove(document);
        }

        /// <summary>The tab selected now: if it is a document's, its window is about to be shown.</summary>
        public void Shown(TabPage page)
        {
            EditorDocument document = Document(page);
            if (document == null)
                return;
            bool first = m_shownOnce.Add(document);
            m_visible.Add(document);
            Raise(sink => sink.OnBeforeDocumentWindowShow(m_cookies[document], first ? 1 : 0, document.Frame));
        }

        /// <summary>A tab left the window: if it was a shown document's, its window is hidden.</summary>
        public void Hidden(TabPage page)
        {
            EditorDocument document = Document(page);
            if (document == null || !m_visible.Remove(document))
                return;
            Raise(sink => sink.OnAfterDocumentWindowHide(m_cookies[document], document.Frame));
        }

        EditorDocument Document(TabPage page)
        {
            EditorDocument document = page == null ? null : page.Tag as EditorDocument;
            return document != null && m_cookies.ContainsKey(document) ? document : null;
        }

        /// <summary>Tells every sink; one that fails is reported in the Output window and the others still hear it.</summary>
        void Raise(Func<IVsRunningDocTableEvents, int> call)
        {
            foreach (IVsRunningDocTableEvents sink in m_sinks.Values.ToList())
            {
                try
                {
                    call(sink);
                }
                catch (Exception e)
                {
                    m_ide.Output.Write("IDE", "A running document table sink failed: " + e.Message);
                }
            }
        }
    }
}
