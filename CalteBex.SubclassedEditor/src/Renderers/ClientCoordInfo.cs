/*
 * Holds coordinate data for an editor view: the view rectangle, the size of one scroll unit, and
 * the x position where the editing area begins. It is a plain holder with no checks.
 */
using System.Drawing;

namespace CalteBex.SubclassedEditor.Renderers
{
    public class ClientCoordInfo
    {
        private Rectangle m_viewCoords;
        /// <summary>
        /// Renderers use the width as the width of one character column.
        /// </summary>
        private Size m_scrollUnits;
        private int m_editorAreaLeftEdge;

        public ClientCoordInfo()
        {

        }

        public Rectangle ViewCoords
        {
            get
            {
                return m_viewCoords;
            }
            set
            {
                m_viewCoords = value;
            }
        }

        public Size ScrollUnits
        {
            get
            {
                return m_scrollUnits;
            }
            set
            {
                m_scrollUnits = value;
            }
        }

        public int EditorAreaLeftEdge
        {
            get
            {
                return m_editorAreaLeftEdge;
            }
            set
            {
                m_editorAreaLeftEdge = value;
            }
        }
    }
}
