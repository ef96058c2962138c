using System;
using System.Drawing;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// A translucent band across the view over the caret's line, framed in BorderColor, with a
	/// tick mark under every column when ShowTickMarks is set: short ones, longer every fifth
	/// column and longest every tenth.
	/// </summary>
	public class RulerLinePanel : BaseRenderEditView
	{
		protected Color m_borderColor = Color.Black;
		protected Color m_fillColor = Color.SteelBlue;
		protected bool m_showTickMarks = true;

		public RulerLinePanel()
		{
		}

		#region Properties

		/// <summary>
		/// Opacity of the band's fill, from 0 to 1; the frame and the ticks are opaque.
		/// </summary>
		public virtual float Alpha
		{
			get
			{
				return m_extendedGraphics.Alpha;
			}
			set
			{
				m_extendedGraphics.Alpha = value;
			}
		}

		public virtual Color BorderColor
		{
			get
			{
				return m_borderColor;
			}
			set
			{
				m_borderColor = value;
			}
		}

		public virtual Color FillColor
		{
			get
			{
				return m_fillColor;
			}
			set
			{
				m_fillColor = value;
			}
		}

		public bool ShowTickMarks
		{
			get
			{
				return m_showTickMarks;
			}
			set
			{
				m_showTickMarks = value;
			}
		}

		#endregion

		public override bool Render(Graphics g)
		{
			int lineNum = 0;
			int charNum = 0;
			int viewLine = 0;
			int viewCol = 0;
			m_textView.GetCaretPos(out lineNum, out charNum);
			IVsLayeredTextView layeredTextView = m_textView as IVsLayeredTextView;
			IVsTextLayer layer = null;
			layeredTextView.GetTopmostLayer(out layer);
			layer.BaseLineIndexToLocal(lineNum, charNum, out viewLine, out viewCol);

			ClientCoordInfo ccInfo = null;
			RendererUtility.GetClientCoordInfo(m_textView, out ccInfo);
			Rectangle viewCoords = ccInfo.ViewCoords;
			Size scrollUnits = ccInfo.ScrollUnits;
			int left = ccInfo.EditorAreaLeftEdge;

			// The band's top is where the caret's line starts in the window.
			POINT[] lineStart = new POINT[1];
			m_textView.GetPointOfLineColumn(viewLine, 0, lineStart);
			Rectangle band = new Rectangle(left, lineStart[0].y, viewCoords.Width, scrollUnits.Height - 1);

			int alpha = (int)(Math.Max(0f, Math.Min(1f, m_extendedGraphics.Alpha)) * 255);
			using (SolidBrush fill = new SolidBrush(Color.FromArgb(alpha, m_fillColor)))
			using (Pen border = new Pen(m_borderColor, 1.0f))
			{
				g.FillRectangle(fill, band);
				g.DrawRectangle(border, band);

				if (m_showTickMarks && scrollUnits.Width > 0)
				{
					// Columns from the first visible one; a tick sits at the left of its column.
					int firstColumn = viewCoords.Left / scrollUnits.Width;
					int columns = viewCoords.Width / scrollUnits.Width;
					for (int i = 1; i <= columns; i++)
					{
						int column = firstColumn + i;
						int x = left + i * scrollUnits.Width;
						int length = column % 10 == 0 ? band.Height / 2 : (column % 5 == 0 ? band.Height / 3 : band.Height / 6);
						g.DrawLine(border, x, band.Bottom, x, band.Bottom - Math.Max(1, length));
					}
				}
			}
			return true;
		}
	}
}
