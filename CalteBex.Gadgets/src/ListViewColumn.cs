/*
 * Holds one list view column's header text, width and display order as public fields for XML
 * serialization; the parameterless constructor, which XmlSerializer needs, sets an empty header,
 * width 10 and order 0.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

namespace CalteBex.Gadgets
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot("ListViewColumn")]
    public class ListViewColumn
    {
        public string header;
        public int width;
        public int order;
        public ListViewColumn()
        {
            header = "";
            width = 10;
            order = 0;
        }
        public ListViewColumn(string colHeader, int colWidth, int colOrder)
        {
            header = colHeader;
            width = colWidth;
            order = colOrder;
        }
    }
}
