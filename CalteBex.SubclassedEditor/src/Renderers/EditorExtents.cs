/*
 * Holds editor layout settings as one value type: a language name, indent and tab sizes, and three
 * margins.
 */
namespace CalteBex.SubclassedEditor.Renderers
{
    #region Using directives

    using System.Windows.Forms;

    #endregion

    public struct EditorExtents
    {
        public string Language;
        public int   IndentSize;
        public int   TabSize;
        /// <summary>
        /// Each margin pairs an on flag with its width.
        /// </summary>
        public bool  IndicatorMarginOn;
        public int   IndicatorMarginWidth;
        public bool  LineNumbersOn;
        public int   LineNumbersWidth;
        public bool  SelectionMarginOn;
        public int   SelectionMarginWidth;
    }
}
