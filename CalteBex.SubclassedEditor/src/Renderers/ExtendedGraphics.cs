using System.Drawing;
using System.Drawing.Imaging;

namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// Draws bitmaps with an overall opacity, Alpha, from 0 (invisible) to 1 (opaque).
	/// </summary>
	public class ExtendedGraphics
	{
		private float m_alpha;

		/// <summary>
		/// Opaque.
		/// </summary>
		public ExtendedGraphics() : this(1.0f)
		{
		}

		public ExtendedGraphics(float alpha)
		{
			m_alpha = alpha;
		}

		public float Alpha
		{
			get
			{
				return m_alpha;
			}

			set
			{
				m_alpha = value;
			}
		}

		/// <summary>
		/// Draws the bitmap scaled into the destination, ignoring Alpha.
		/// </summary>
		public void DrawBitmap(Graphics g, Bitmap bitmap, Rectangle destination)
		{
			g.DrawImage(bitmap, destination);
		}

		/// <summary>
		/// Draws the bitmap scaled into the destination with every pixel's opacity multiplied by
		/// Alpha.
		/// </summary>
		public void DrawTransparentBitmap(Graphics g, Bitmap bitmap, Rectangle destination)
		{
			ColorMatrix matrix = new ColorMatrix();
			matrix.Matrix33 = m_alpha;

			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				g.DrawImage(bitmap, destination, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
			}
		}
	}
}
