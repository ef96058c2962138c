using CalteBex.Logging;
using System;
using System.Drawing;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using CalteBex.SubclassedEditor.Animation;
using System.Drawing.Drawing2D;

namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// Draws a dashed vertical line at the caret line's indentation, sliding smoothly when the
	/// indent changes.
	/// </summary>
	public class IndentationGuide : BaseRenderEditView
	{
		protected Color m_lineColor = Color.Black;
		protected int m_tabSize = 4;
		protected int m_indentSize = 4;
		protected bool m_animateIndentationGuide = true;
		/// <summary>
		/// int.MaxValue ensures the first render counts as an indent change.
		/// </summary>
		protected int m_lastWhitespaceCount = int.MaxValue;

		protected EditorExtents m_editorExtents;
		protected Font m_editorFont;
		protected WaveInterpolator m_interpolator;

		public IndentationGuide()
		{
		}

		public override bool Initialize(IntPtr editorViewHwnd, Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame pFrame)
		{
			bool ret = base.Initialize(editorViewHwnd, pFrame);
			RefreshEditorExtents();
			m_interpolator = new WaveInterpolator(0.4f);
			m_interpolator.Fps = 20;
			m_interpolator.OnValueChange += Interpolator_OnValueChange;
			return ret;
		}

		protected void RefreshEditorExtents()
		{
			ClientCoordInfo ccInfo = null;
			RendererUtility.GetClientCoordInfo(m_textView, out ccInfo);

			try
			{
				RendererUtility.GetEditorExtents(m_window.Document, ccInfo.ScrollUnits, out m_editorExtents);
			}
			catch (Exception ex)
			{
				SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
				// If extents cannot be read, the guide is disabled instead of using missing tab
				// size data.
				m_isEnabled = false;
			}
		}

		#region Properties

		public bool AnimateIndentationGuide
		{
			get
			{
				return m_animateIndentationGuide;
			}
			set
			{
				m_animateIndentationGuide = value;
			}
		}

		public float AnimationSpeed
		{
			get
			{
				return m_interpolator.Duration;
			}
			set
			{
				m_interpolator.Duration = value;
			}
		}
		
		public virtual Color LineColor
		{
			get
			{
				return m_lineColor;
			}
			set
			{
				m_lineColor = value;
			}
		}
	
		#endregion

		private void Interpolator_OnValueChange()
		{
			Rectangle invalidRect = new Rectangle(0, 0, 1, 1);
			RaiseRefreshViewEvent(invalidRect);
		}

		public override bool Render(Graphics g)
		{
			Pen pen = null;

			try
			{
				if (m_editorFont == null)
					m_editorFont = RendererUtility.GetTextEditorFont();

				pen = new Pen(m_lineColor, 1.0f);

				int lineNum = 0;
				int charNum = 0;
				int viewLine = 0;
				int viewCol = 0;
				m_textView.GetCaretPos(out lineNum, out charNum);
				IVsLayeredTextView layeredTextView = m_textView as IVsLayeredTextView;
				IVsTextLayer layer = null;
				layeredTextView.GetTopmostLayer(out layer);
				layer.BaseLineIndexToLocal(lineNum, charNum, out viewLine, out viewCol);


				// Get client coordinate info
				ClientCoordInfo ccInfo = null;
				RendererUtility.GetClientCoordInfo(m_textView, out ccInfo);

				Rectangle viewCoords = ccInfo.ViewCoords;
				Size scrollUnits = ccInfo.ScrollUnits;
				int editorAreaLeftEdge = ccInfo.EditorAreaLeftEdge;

				pen.DashStyle = DashStyle.Dash;
				pen.DashCap = DashCap.Flat;
				float[] penStyle = new float[] { 3.0f, 4.0f };
				pen.DashPattern = penStyle;

				// Now using ClientCoordInfo.ScrollUnits to determine space width

				// Get indent info by calculated number of spaces to first
				// non-space character of current line under the cursor
				IVsTextLines textLines = null;
				int length = 0;
				string lineText = "";
				m_textView.GetBuffer(out textLines);
				textLines.GetLengthOfLine(lineNum, out length);
				textLines.GetLineText(lineNum, 0, lineNum, length, out lineText);
				bool hitNonSpace = false;
				int numIndentSpaces = 0;
				for (int i = 0; i < length; i++)
				{
					if (lineText[i] == ' ')
					{
						numIndentSpaces++;
					}
					else if (lineText[i] == '\t')
					{
						// A tab advances to the next tab stop.
						numIndentSpaces += m_editorExtents.TabSize - numIndentSpaces % m_editorExtents.TabSize;
					}
					else
					{
						hitNonSpace = true;
						break;
					}
				}
				
				// On a blank or whitespace-only line with no indent, the caret column is used.
				if (!hitNonSpace && numIndentSpaces == 0)
					numIndentSpaces = charNum;

				// Take the number of spaces over and multiply by the width 
				// of one character and adjust offset to avoid gutter area
				int lineX = numIndentSpaces * scrollUnits.Width + editorAreaLeftEdge;

				if (m_animateIndentationGuide)
				{
					// When indent value changes, interpolate between the old
					// value and the new value so it looks as if we are 
					// switching indentation levels
					if ((int)m_interpolator.End != lineX && numIndentSpaces != m_lastWhitespaceCount)
					{
						// Starting from the current value lets an interrupted slide go on smoothly
						// from where it stopped.
						m_interpolator.Begin = m_interpolator.InterpolatedValue;
						m_interpolator.End = lineX;
						m_interpolator.Run();
					}
					// Horizontal scroll is taken off after interpolation, so the animation works
					// in document pixels.
					lineX = (int)m_interpolator.InterpolatedValue - viewCoords.Left;
				}
				else
				{
					lineX -= viewCoords.Left;
				}
				

				// A line scrolled left into the gutter is not drawn.
				if (lineX >= editorAreaLeftEdge)
				{
					g.DrawLine(pen, lineX, 0, lineX, viewCoords.Height);
				}

				m_lastWhitespaceCount = numIndentSpaces;
			}
			catch
			{
				// Eat any exceptions related to out of bounds coordinates with
				// drawing the text editor indent line because to edit view may
				// not be finished yet
			}
			finally
			{
				if (pen != null)
					pen.Dispose();
			}

			return true;
		}
	}

}
