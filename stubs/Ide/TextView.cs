// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the text view and text
// buffer of an editor document (IVsTextView, IVsTextLines) and SVsTextManager.GetActiveView.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;

namespace CalteBex.Ide
{
    /// <summary>The view of a document's editor: caret, selection, window.</summary>
    public partial class TextViewImpl
    {
        readonly IdeForm m_ide;
        readonly EditorDocument m_document;

        public TextViewImpl(IdeForm ide, EditorDocument document)
        {
            m_ide = ide;
            m_document = document;
            Lines = new TextLinesImpl(ide, document);
            Object = ComProxy.Wrap<IVsTextView>(this, typeof(IVsLayeredTextView));
        }

        /// <summary>This view as IVsTextView (and IVsLayeredTextView).</summary>
        public IVsTextView Object { get; private set; }

        public TextLinesImpl Lines { get; private set; }

        EditorTextBox Editor { get { return m_document.Editor; } }

        public int GetBuffer(out IVsTextLines ppBuffer)
        {
            ppBuffer = Lines.Object;
            return VSConstants.S_OK;
        }

        public IntPtr GetWindowHandle()
        {
            return m_ide.Ui(() => Editor.Handle);
        }

        public int GetCaretPos(out int piLine, out int piColumn)
        {
            int line = 0, column = 0;
            // The caret is the selection's end here, and GetSelection gives the start as the
            // anchor, whichever way the selection was made; Visual Studio puts the caret at the
            // active end, so a backward selection there has its anchor after its end.
            m_ide.Ui(() => Lines.LineColumn(Editor.SelectionStart + Editor.SelectionLength, out line, out column));
            piLine = line;
            piColumn = column;
            return VSConstants.S_OK;
        }

        public int SetCaretPos(int iLine, int iColumn)
        {
            m_ide.Ui(() => Editor.Select(Lines.Position(iLine, iColumn), 0));
            return VSConstants.S_OK;
        }

        public int GetSelectedText(out string pbstrText)
        {
            pbstrText = m_ide.Ui(() => Editor.SelectedText);
            return VSConstants.S_OK;
        }

        public int GetSelection(out int piAnchorLine, out int piAnchorCol, out int piEndLine, out int piEndCol)
        {
            int al = 0, ac = 0, el = 0, ec = 0;
            m_ide.Ui(() =>
            {
                Lines.LineColumn(Editor.SelectionStart, out al, out ac);
                Lines.LineColumn(Editor.SelectionStart + Editor.SelectionLength, out el, out ec);
            });
            piAnchorLine = al; piAnchorCol = ac; piEndLine = el; piEndCol = ec;
            return VSConstants.S_OK;
        }
    }

    /// <summary>The text of a document's editor, by lines and columns.</summary>
    public class TextLinesImpl
    {
        readonly IdeForm m_ide;
        readonly EditorDocument m_document;

        public TextLinesImpl(IdeForm ide, EditorDocument document)
        {
            m_ide = ide;
            m_document = document;
            Object = ComProxy.Wrap<IVsTextLines>(this, typeof(IVsTextBuffer));
        }

        public IVsTextLines Object { get; private set; }

        string[] AllLines { get { return m_ide.Ui(() => m_document.Editor.Text).Split(new[] { "\r\n" }, StringSplitOptions.None); } }

        /// <summary>The line and column of a character index of the editor's text.</summary>
        public void LineColumn(int position, out int line, out int column)
        {
            string text = m_document.Editor.Text.Substring(0, Math.Min(position, m_document.Editor.TextLength));
            line = text.Split(new[] { "\r\n" }, StringSplitOptions.None).Length - 1;
            column = text.Length - (text.LastIndexOf("\r\n", StringComparison.Ordinal) + (line > 0 ? 2 : 0));
            if (line == 0)
                column = text.Length;
        }

        /// <summary>The character index of a line and column.</summary>
        public int Position(int line, int column)
        {
            string[] lines = AllLines;
            line = Math.Max(0, Math.Min(line, lines.Length - 1));
            return lines.Take(line).Sum(l => l.Length + 2) + Math.Min(column, lines[line].Length);
        }

        public int GetLineCount(out int piLineCount)
        {
            piLineCount = AllLines.Length;
            return VSConstants.S_OK;
        }

        public int GetLastLineIndex(out int piLine, out int piIndex)
        {
            string[] lines = AllLines;
            piLine = lines.Length - 1;
            piIndex = lines[piLine].Length;
            return VSConstants.S_OK;
        }

        public int GetLengthOfLine(int iLine, out int piLength)
        {
            string[] lines = AllLines;
            piLength = iLine >= 0 && iLine < lines.Length ? lines[iLine].Length : 0;
            return iLine >= 0 && iLine < lines.Length ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        public int GetSize(out int piLength)
        {
            piLength = m_ide.Ui(() => m_document.Editor.TextLength);
            return VSConstants.S_OK;
        }

        public int GetLineText(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, out string pbstrBuf)
        {
            int start = Position(iStartLine, iStartIndex), end = Position(iEndLine, iEndIndex);
            pbstrBuf = m_ide.Ui(() => m_document.Editor.Text).Substring(start, Math.Max(0, end - start));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Replaces the text between two points with iNewLen characters at pszText, a string in the
        /// platform's own form (as Marshal.StringToHGlobalAuto writes it: UTF-16 on Windows, UTF-8 here).
        /// </summary>
        public int ReplaceLines(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, IntPtr pszText, int iNewLen, TextSpan[] pChangedSpan)
        {
            string text = pszText == IntPtr.Zero ? "" : Marshal.PtrToStringAuto(pszText);
            text = text.Substring(0, Math.Min(iNewLen, text.Length));
            // pChangedSpan is left untouched in this stub, unlike Visual Studio, which fills its
            // first element with the span of the new text when an array is given.
            Replace(Position(iStartLine, iStartIndex), Position(iEndLine, iEndIndex), text);
            return VSConstants.S_OK;
        }

        public void Replace(int start, int end, string text)
        {
            m_ide.Ui(() =>
            {
                EditorTextBox editor = m_document.Editor;
                editor.Text = editor.Text.Substring(0, start) + text.Replace("\r\n", "\n").Replace("\n", "\r\n") + editor.Text.Substring(end);
            });
        }
    }

    /// <summary>SVsTextManager: the active editor's view.</summary>
    public class TextManagerImpl
    {
        readonly IdeForm m_ide;

        public TextManagerImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public int GetActiveView(int fMustHaveFocus, IVsTextBuffer pBuffer, out IVsTextView ppView)
        {
            // fMustHaveFocus and pBuffer are ignored here, unlike Visual Studio, where a nonzero
            // fMustHaveFocus asks for a view that has focus and a non-null pBuffer limits the
            // answer to views of that buffer.
            EditorDocument document = m_ide.ActiveDocument;
            ppView = document == null ? null : document.View.Object;
            return document == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }
}
