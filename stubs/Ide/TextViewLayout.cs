// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the layout of a text view
// (IVsTextView line height, scroll positions, the window point of a line and column; the topmost
// text layer of IVsLayeredTextView, which has no outlining here) and the environment's settings a
// package reads through DTE.Properties: Text Editor > language (TabSize, IndentSize) and Fonts and
// Colors > Text Editor (FontFamily, FontSize).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace CalteBex.Ide
{
    public partial class TextViewImpl
    {
        const int SB_HORZ = 0;

        /// <summary>How far the editor is scrolled, in pixels. Mono's TextBox keeps it in its own scroll bars.</summary>
        Point ScrollOffset
        {
            get
            {
                ScrollBar h = EditorScrollBar("hscroll"), v = EditorScrollBar("vscroll");
                return new Point(h == null ? 0 : h.Value, v == null ? 0 : v.Value);
            }
        }

        ScrollBar EditorScrollBar(string name)
        {
            FieldInfo info = typeof(TextBoxBase).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return info == null ? null : info.GetValue(Editor) as ScrollBar;
        }

        /// <summary>The client area less the scroll bars shown in it.</summary>
        Size TextAreaSize
        {
            get
            {
                ScrollBar h = EditorScrollBar("hscroll"), v = EditorScrollBar("vscroll");
                Size size = Editor.ClientSize;
                return new Size(size.Width - (v != null && v.Visible ? v.Width : 0), size.Height - (h != null && h.Visible ? h.Height : 0));
            }
        }

        /// <summary>The width of a character of the editor's fixed-width font.</summary>
        int CharWidth
        {
            get
            {
                using (Graphics g = Editor.CreateGraphics())
                    return (int)Math.Round(g.MeasureString(new string('x', 10), Editor.Font, PointF.Empty, StringFormat.GenericTypographic).Width / 10);
            }
        }

        int LineHeight
        {
            get
            {
                if (Editor.Lines.Length < 2)
                    return Editor.Font.Height;
                return Editor.GetPositionFromCharIndex(Lines.Position(1, 0)).Y - Editor.GetPositionFromCharIndex(0).Y;
            }
        }

        public int GetLineHeight(out int piLineHeight)
        {
            piLineHeight = m_ide.Ui(() => LineHeight);
            return VSConstants.S_OK;
        }

        /// <summary>Units are columns (SB_HORZ) or lines (SB_VERT).</summary>
        public int GetScrollInfo(int iBar, out int piMinUnit, out int piMaxUnit, out int piVisibleUnits, out int piFirstVisibleUnit)
        {
            int[] info = m_ide.Ui(() =>
            {
                string[] lines = Editor.Lines;
                Size area = TextAreaSize;
                Point scroll = ScrollOffset;
                if (iBar == SB_HORZ)
                {
                    int width = CharWidth;
                    return new[] { Math.Max(0, lines.Select(l => l.Length).DefaultIfEmpty(0).Max()), area.Width / width, scroll.X / width };
                }
                int height = LineHeight;
                return new[] { Math.Max(0, lines.Length - 1), area.Height / height, scroll.Y / height };
            });
            piMinUnit = 0;
            piMaxUnit = info[0];
            piVisibleUnits = info[1];
            piFirstVisibleUnit = info[2];
            return VSConstants.S_OK;
        }

        /// <summary>The client point of the top left of a character cell; a column past the line's end is a virtual space.</summary>
        public int GetPointOfLineColumn(int iLine, int iCol, POINT[] ppt)
        {
            Point point = m_ide.Ui(() =>
            {
                int length;
                Lines.GetLengthOfLine(iLine, out length);
                // Mono 6.8 gives the position in the document plus (not less) the scroll offset.
                Point position = Editor.GetPositionFromCharIndex(Lines.Position(iLine, Math.Min(iCol, length)));
                Point scroll = ScrollOffset;
                return new Point(position.X - 2 * scroll.X + Math.Max(0, iCol - length) * CharWidth, position.Y - 2 * scroll.Y);
            });
            ppt[0].x = point.X;
            ppt[0].y = point.Y;
            return VSConstants.S_OK;
        }

        public int GetTopmostLayer(out IVsTextLayer ppLayer)
        {
            ppLayer = ComProxy.Wrap<IVsTextLayer>(new TextLayerImpl());
            return VSConstants.S_OK;
        }
    }

    /// <summary>The view's only layer: its lines and columns are the buffer's.</summary>
    public class TextLayerImpl
    {
        public int BaseLineIndexToLocal(int iBaseLine, int iBaseIndex, out int piLocalLine, out int piLocalIndex)
        {
            piLocalLine = iBaseLine;
            piLocalIndex = iBaseIndex;
            return VSConstants.S_OK;
        }
    }

    public partial class DteImpl
    {
        /// <summary>DTE.Properties[category, page]: the settings of a Tools > Options page.</summary>
        public Properties get_Properties(string Category, string Page)
        {
            Dictionary<string, object> page = EnvironmentSettings.Page(Category, Page);
            if (page == null)
                throw new ArgumentException("No options page " + Category + " > " + Page + ".");
            return PropertiesImpl.Of(page);
        }
    }

    /// <summary>The settings of the environment by options page, with their defaults.</summary>
    public static class EnvironmentSettings
    {
        static readonly Dictionary<string, Dictionary<string, object>> s_pages = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        static EnvironmentSettings()
        {
            foreach (string language in new[] { "CSharp", "Basic", "C/C++", "PlainText" })
                s_pages["TextEditor\\" + language] = new Dictionary<string, object> { { "TabSize", 4 }, { "IndentSize", 4 } };
            s_pages["TextEditor\\XML"] = new Dictionary<string, object> { { "TabSize", 2 }, { "IndentSize", 2 } };
            // The font every EditorTextBox has.
            s_pages["FontsAndColors\\TextEditor"] = new Dictionary<string, object> { { "FontFamily", FontFamily.GenericMonospace.Name }, { "FontSize", (short)10 } };
        }

        public static Dictionary<string, object> Page(string category, string page)
        {
            Dictionary<string, object> found;
            return s_pages.TryGetValue(category + "\\" + page, out found) ? found : null;
        }
    }
}
