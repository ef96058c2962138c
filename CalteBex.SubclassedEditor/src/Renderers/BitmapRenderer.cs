/*
 * Draws one bitmap into the editor view at one of nine alignments, optionally treating one colour
 * as transparent and blending with an alpha value. The constructor loads the image and creates the
 * ExtendedGraphics helper. Render clips to the editor area, asks GetRenderLocations for target
 * rectangles and draws the bitmap into each. A failed load leaves the bitmap null, which disables
 * the renderer and makes Render draw nothing.
 */
using CalteBex.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalteBex.SubclassedEditor.Renderers
{
	public class BitmapRenderer: BaseRenderEditView
	{
		protected Bitmap	m_bitmap;
		/// <summary>
		/// The one-argument form always requests transparency.
		/// </summary>
		public BitmapRenderer(String filename): this(filename, true)	{	}

		protected ContentAlignment	m_alignment = ContentAlignment.TopRight;
		/// <summary>
		/// Magenta is the default key colour; it is replaced only when transparency is requested.
		/// </summary>
		protected Color m_transparentColor = Color.FromArgb(255, 0, 255);

		public BitmapRenderer(String filename, bool isTransparent)
		{
			try
			{
				m_bitmap = new Bitmap(filename);
				if (isTransparent)
				{
					// The top-left pixel's colour becomes the key, so every pixel of that colour
					// is made transparent.
					m_transparentColor = m_bitmap.GetPixel(0, 0);
					m_bitmap.MakeTransparent(m_transparentColor);
				}
			}
			catch (Exception e)
			{
				// A load failure is logged rather than rethrown, so construction still succeeds.
				SELogging.HandleException(SEExceptionPolicy.ExpectedException, e);
				m_bitmap = null;
			}
			// This runs even after a failed load, so Alpha stays usable.
			m_extendedGraphics = new ExtendedGraphics(0.3f);
		}
		public override void Dispose()
		{
			base.Dispose();
			if (m_bitmap != null)
			{
				m_bitmap.Dispose();
			}
		}
		public override bool IsEnabled
		{
			get
			{
				// Reports disabled whenever the image failed to load, whatever the enabled flag
				// says.
				return m_isEnabled && m_bitmap != null;
			}
		}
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
		public virtual ContentAlignment	Alignment
		{
			get
			{
				return m_alignment;
			}
			set
			{
				m_alignment = value;
			}
		}
		public override bool Render(Graphics g)
		{
			if ( m_bitmap == null )
			{
				// Reports success even though nothing is drawn.
				return true;
			}
			ClientCoordInfo clientInfo = null;

			RendererUtility.GetClientCoordInfo(m_textView, out clientInfo);
			// set clip, so we only draw in the editor area
			Rectangle clipRect = new Rectangle();
			// start at the editor area's left edge, so nothing is drawn over the line numbers
			clipRect.Location = new Point(clientInfo.EditorAreaLeftEdge, 0);
			clipRect.Size = new Size(clientInfo.ViewCoords.Width, clientInfo.ViewCoords.Height);
			g.SetClip(clipRect);

			List<Rectangle> renderLocations = GetRenderLocations(clientInfo);
			foreach (Rectangle renderLocation in renderLocations )
			{
				// An alpha at or below 0.99, such as 0.3, takes the blended path; anything above
				// it is drawn opaque.
				if (m_extendedGraphics.Alpha <= 0.99f)
				{
					m_extendedGraphics.DrawTransparentBitmap(g, m_bitmap, renderLocation);
				}
				else
				{
					m_extendedGraphics.DrawBitmap(g, m_bitmap, renderLocation);
				}
			}
			// Resetting the clip keeps later drawing on the same Graphics from being confined to
			// the editor area.
			g.ResetClip();
			return true;
		}
		protected virtual List<Rectangle> GetRenderLocations(ClientCoordInfo coordInfo)
		{
			List<Rectangle> result = new List<Rectangle>();
			// compute a rectangle that is in the correct location
			Rectangle location;
			int x = 0, y = 0;
			Rectangle viewCoords = coordInfo.ViewCoords;
			Size scrollUnits = coordInfo.ScrollUnits;
			// For a view 800 wide and a bitmap 100 wide, TopCenter gives x = 350 and TopRight
			// gives x = 700.
			switch (m_alignment)
			{
				case ContentAlignment.TopLeft:
					// we need to include the line number area
					x = scrollUnits.Height;
					break;
				case ContentAlignment.TopCenter:
					x = (int)(viewCoords.Width/2.0f - m_bitmap.Width/2.0f);
					break;
				case ContentAlignment.TopRight:
					x = viewCoords.Width - m_bitmap.Width ;
					break;
				case ContentAlignment.MiddleLeft:
					y = (int)(viewCoords.Height/2.0f - m_bitmap.Height/2.0f);
					x = scrollUnits.Height;
					break;
				case ContentAlignment.MiddleCenter:
					y = (int)(viewCoords.Height/2.0f - m_bitmap.Height/2.0f);
					x = (int)(viewCoords.Width/2.0f - m_bitmap.Width/2.0f);
					break;
				case ContentAlignment.MiddleRight:
					y = (int)(viewCoords.Height/2.0f - m_bitmap.Height/2.0f);
					x = viewCoords.Width - m_bitmap.Width ;
					break;
				case ContentAlignment.BottomLeft:
					y = viewCoords.Height- m_bitmap.Height;
					x = scrollUnits.Height;
					break;
				case ContentAlignment.BottomCenter:
					y = viewCoords.Height- m_bitmap.Height;
					x = (int)(viewCoords.Width/2.0f - m_bitmap.Width/2.0f);
					break;
				case ContentAlignment.BottomRight:
					y = viewCoords.Height- m_bitmap.Height;
					x = viewCoords.Width - m_bitmap.Width ;
					break;
			}
			// no offsets, this has been done with the clip rect
			if ( m_locked )
			{
				location = new Rectangle(x, y, m_bitmap.Width, m_bitmap.Height);
			}
			else
			{
				// When not locked, the image scrolls with the content: with y = 0 and a view top
				// of 120, it is drawn at -120, off the top.
				location = new Rectangle(x - viewCoords.Left, y - viewCoords.Top, m_bitmap.Width, m_bitmap.Height);
			}
			result.Add(location);
			return result;
		}
	}
}
