namespace CalteBex.SubclassedEditor.Renderers
{
	/// <summary>
	/// This class inherits from BitmapRenderer.  
	/// It overrides the GetRenderLocations method to tile the bitmap in the editor control.
	/// </summary>

	public class TiledBitmapRenderer : BitmapRenderer
	{
		#region Public Methods

		public TiledBitmapRenderer(string filename) : base(filename, false)
		{
		}	

		#endregion Public Methods

		
		#region Overridden Methods

		/// <summary>
		/// Returns list of rectangles that specify where to draw the bitmap.
		/// </summary>
		protected override System.Collections.Generic.List<System.Drawing.Rectangle> GetRenderLocations(ClientCoordInfo coordInfo)
		{
			System.Collections.Generic.List<System.Drawing.Rectangle> rectList = new System.Collections.Generic.List<System.Drawing.Rectangle>();
			
			// Need to draw this many columns in the bitmap
			int	columnsToDraw	= 0;

			// Need to draw this many rows in the bitmap
			int rowsToDraw		= 0;

			// Current top-left X coordinate
			int topLeftX		= 0;

			// Current top-left Y coordinate
			int topLeftY		= 0;

			// Area of the control that is displaying the text
			System.Drawing.Rectangle viewCoords = coordInfo.ViewCoords;

			// We need two columns for the edge of the view coordinate where the left column is a remainder so our bitmap remains continuous
			int	columnWidth = m_bitmap.Width;

			// We need two rows for the ege of the view coordinates where the top row is a remainder so our bitmap remains continuous
			int	rowHeight = m_bitmap.Height;

			int editorAreaLeftEdge = coordInfo.EditorAreaLeftEdge;

			if (!m_locked)
			{
				// Two extra tiles cover the partial tile at each edge. For example, a width of 120
				// with 50-pixel tiles gives 4 columns spanning -30 to 170. A zero-sized bitmap
				// throws DivideByZeroException here.
				columnsToDraw = (viewCoords.Width / columnWidth) + 2;
				rowsToDraw = (viewCoords.Height / rowHeight) + 2;

				// For a non-negative Left this equals -(Left % columnWidth), so tiles follow the
				// text. For example, Left 130 with width 50 gives 100 - 130 = -30.
				topLeftX  = ( (viewCoords.Left / columnWidth) * columnWidth ) - viewCoords.Left;
				topLeftY =  ( (viewCoords.Top / rowHeight) * rowHeight) - viewCoords.Top;
			}
			else
			{

				// Locked tiles start at 0, so only one extra tile is needed for the right or
				// bottom remainder.
				columnsToDraw = viewCoords.Width / columnWidth + 1;
				rowsToDraw = viewCoords.Height / rowHeight + 1;
			}

			// Compute the location of each block
			for (int i = 0; i < columnsToDraw; i++)
			{
				for (int j = 0; j < rowsToDraw; j++)
				{
					System.Drawing.Rectangle tiledRectangle;

					tiledRectangle = new System.Drawing.Rectangle();
					tiledRectangle.Location = new System.Drawing.Point(topLeftX + (i * columnWidth) + editorAreaLeftEdge, 
						topLeftY + (j * rowHeight));
					tiledRectangle.Size = new System.Drawing.Size(columnWidth, rowHeight);

					rectList.Add(tiledRectangle);
				}
			}

			return rectList;
		}

		#endregion Overridden Methods

	}
}
