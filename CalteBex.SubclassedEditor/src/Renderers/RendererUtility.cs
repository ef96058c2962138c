using System;
using System.Drawing;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// What the renderers read of an editor: where its view is, the size of a character cell, the
	/// text editor settings of its language and the text editor font.
	/// </summary>
	public class RendererUtility
	{
		private const int SB_HORZ = 0;
		private const int SB_VERT = 1;

		private RendererUtility()
		{
		}

		/// <summary>
		/// ScrollUnits is one character cell (width of a character, height of a line).
		/// ViewCoords is the visible part of the text in document pixels: scrolled over by Left
		/// and down by Top, as wide and high as the columns and lines that fit.
		/// EditorAreaLeftEdge is the client x where the first visible column starts.
		/// </summary>
		public static void GetClientCoordInfo(IVsTextView textView, out ClientCoordInfo info)
		{
			info = new ClientCoordInfo();

			int lineHeight;
			textView.GetLineHeight(out lineHeight);

			int minUnit, maxUnit, visibleColumns, firstColumn, visibleLines, firstLine;
			textView.GetScrollInfo(SB_HORZ, out minUnit, out maxUnit, out visibleColumns, out firstColumn);
			textView.GetScrollInfo(SB_VERT, out minUnit, out maxUnit, out visibleLines, out firstLine);

			// The character width is the step from the first visible column to the next.
			POINT[] first = new POINT[1];
			POINT[] next = new POINT[1];
			textView.GetPointOfLineColumn(firstLine, firstColumn, first);
			textView.GetPointOfLineColumn(firstLine, firstColumn + 1, next);
			int charWidth = next[0].x - first[0].x;

			info.ScrollUnits = new Size(charWidth, lineHeight);
			info.ViewCoords = new Rectangle(firstColumn * charWidth, firstLine * lineHeight,
				visibleColumns * charWidth, visibleLines * lineHeight);
			info.EditorAreaLeftEdge = first[0].x;
		}

		/// <summary>
		/// The language of the document and its tab and indent sizes from the text editor
		/// settings (Tools > Options > Text Editor > language). Throws when the environment has no
		/// settings for the language.
		/// </summary>
		public static void GetEditorExtents(Document document, Size scrollUnits, out EditorExtents extents)
		{
			extents = new EditorExtents();
			extents.Language = document.Language;

			// The settings pages are named like the languages without spaces ("Plain Text" is
			// "PlainText").
			DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
			Properties properties = dte.get_Properties("TextEditor", extents.Language.Replace(" ", ""));
			extents.TabSize = Convert.ToInt32(properties.Item("TabSize").Value);
			extents.IndentSize = Convert.ToInt32(properties.Item("IndentSize").Value);
		}

		/// <summary>
		/// The font of the text editor (Tools > Options > Fonts and Colors > Text Editor).
		/// </summary>
		public static Font GetTextEditorFont()
		{
			DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
			Properties properties = dte.get_Properties("FontsAndColors", "TextEditor");
			string family = (string)properties.Item("FontFamily").Value;
			float size = Convert.ToSingle(properties.Item("FontSize").Value);
			return new Font(family, size);
		}
	}
}
