// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the Output window and its panes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;

namespace CalteBex.Ide
{
    public class OutputWindowImpl
    {
        readonly IdeForm m_ide;
        readonly ComboBox m_paneList = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TextBox m_text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        readonly List<OutputPaneImpl> m_panes = new List<OutputPaneImpl>();

        public OutputWindowImpl(IdeForm ide)
        {
            m_ide = ide;
            View = new Panel { Dock = DockStyle.Fill };
            View.Controls.Add(m_text);
            View.Controls.Add(m_paneList);
            m_paneList.SelectedIndexChanged += (s, e) => ShowPane();
        }

        /// <summary>The Output window's control.</summary>
        public Panel View { get; private set; }

        public OutputWindowPanes OutputWindowPanes { get { return ComProxy.Wrap<OutputWindowPanes>(new PanesImpl(this)); } }

        public IEnumerable<OutputPaneImpl> Panes
        {
            get { lock (m_panes) return m_panes.ToList(); }
        }

        public OutputPaneImpl FindPane(string name)
        {
            lock (m_panes)
                return m_panes.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>One pane per name: writers adding the same pane at once (logging threads do) share it.</summary>
        public OutputPaneImpl AddPane(string name)
        {
            OutputPaneImpl pane;
            lock (m_panes)
            {
                pane = m_panes.FirstOrDefault(p => p.Name == name);
                if (pane != null)
                    return pane;
                pane = new OutputPaneImpl(this, name);
                m_panes.Add(pane);
            }
            m_ide.Ui(() =>
            {
                m_paneList.Items.Add(name);
                m_paneList.SelectedItem = name;
            });
            return pane;
        }

        /// <summary>Writes a line to a pane of the IDE's own, made when first needed.</summary>
        public void Write(string paneName, string line)
        {
            (FindPane(paneName) ?? AddPane(paneName)).OutputString(line + Environment.NewLine);
        }

        internal void PaneChanged(OutputPaneImpl pane)
        {
            m_ide.Ui(() =>
            {
                if ((string)m_paneList.SelectedItem == pane.Name)
                    ShowPane();
            });
        }

        void ShowPane()
        {
            OutputPaneImpl pane = FindPane((string)m_paneList.SelectedItem);
            m_text.Text = pane == null ? "" : pane.Text;
            m_text.SelectionStart = m_text.TextLength;
            m_text.ScrollToCaret();
        }

        class PanesImpl : IEnumerable
        {
            readonly OutputWindowImpl m_window;

            public PanesImpl(OutputWindowImpl window)
            {
                m_window = window;
            }

            /// <summary>The pane of that name; ArgumentException when there is none.</summary>
            public OutputWindowPane Item(object index)
            {
                // Only a name finds a pane in this stub. A numeric index becomes null through as
                // string and so gives ArgumentException, whereas Visual Studio's
                // OutputWindowPanes.Item also takes a 1-based index.
                OutputPaneImpl pane = m_window.FindPane(index as string);
                if (pane == null)
                    throw new ArgumentException("No output pane named " + index);
                return ComProxy.Wrap<OutputWindowPane>(pane);
            }

            public OutputWindowPane Add(string Name)
            {
                return ComProxy.Wrap<OutputWindowPane>(m_window.AddPane(Name));
            }

            public int Count { get { lock (m_window.m_panes) return m_window.m_panes.Count; } }

            public IEnumerator GetEnumerator()
            {
                lock (m_window.m_panes)
                    return m_window.m_panes.Select(p => ComProxy.Wrap<OutputWindowPane>(p)).ToList().GetEnumerator();
            }
        }
    }

    public class OutputPaneImpl
    {
        readonly OutputWindowImpl m_window;
        readonly System.Text.StringBuilder m_text = new System.Text.StringBuilder();

        public OutputPaneImpl(OutputWindowImpl window, string name)
        {
            m_window = window;
            Name = name;
        }

        public string Name { get; private set; }

        public string Text { get { lock (m_text) return m_text.ToString(); } }

        public void OutputString(string Text)
        {
            lock (m_text)
                m_text.Append(Text);
            m_window.PaneChanged(this);
        }

        public void Clear()
        {
            lock (m_text)
                m_text.Clear();
            m_window.PaneChanged(this);
        }

        /// <summary>
        /// Activate does nothing in this stub, whereas Visual Studio's OutputWindowPane.Activate
        /// brings the pane forward in the Output window. Here a pane shows only when AddPane
        /// selects it or the user picks it in the list.
        /// </summary>
        public void Activate() { }
    }
}
