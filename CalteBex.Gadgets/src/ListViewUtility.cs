/*
 * Sorts the rows of a WinForms ListView by one column, comparing that column's text as strings,
 * integers, dates or file sizes. ListViewUtility wraps each item in a SortWrapper with the chosen
 * column index, takes the value type from the column when it is a TypedColumnHeader, sorts the
 * wrappers with a ListViewItemComparer, then clears the list and adds the same items back in
 * order. SortColumnIndex and Ascending are set before SortListView; the index is checked against
 * the column count only when it is assigned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Win32;

namespace CalteBex.Gadgets
{
    public class ListViewUtility
    {
        private ListView m_listView;
        /// <summary>
        /// Starts at 0, the first column, without passing the range check in the setter.
        /// </summary>
        private int m_sortColumnIndex;
        private bool m_ascending = true;

        public ListViewUtility(ListView listView)
        {
            if (listView == null)
            {
                throw new System.ArgumentNullException("listView", "The ListView may not be null");
            }
            m_listView = listView;
        }

        public int SortColumnIndex
        {
            get
            {
                return m_sortColumnIndex;
            }
            set
            {
                // Checked against the column count at assignment time only; with no columns every
                // value throws.
                if (value < 0 || value >= m_listView.Columns.Count)
                {
                    throw new IndexOutOfRangeException();
                }
                m_sortColumnIndex = value;
            }
        }

        public bool Ascending
        {
            get
            {
                return m_ascending;
            }
            set
            {
                m_ascending = value;
            }
        }

        public void SortListView()
        {
            int n = m_listView.Items.Count;
            // BeginUpdate stops redrawing while the items are cleared and added back; EndUpdate
            // below turns it on again.
            m_listView.BeginUpdate();

            List<SortWrapper> sortWrapperList = new List<SortWrapper>();

            int i = 0;
            for (i = 0; i < n; i++)
            {
                sortWrapperList.Add(new SortWrapper(m_listView.Items[i], m_sortColumnIndex));
            }

            
            // default to sorting based on strings
            Type sortType = typeof(string);
            // Only a TypedColumnHeader carries a type; plain ColumnHeader columns are compared as
            // text.
            if (m_listView.Columns[m_sortColumnIndex] is TypedColumnHeader)
            {
                TypedColumnHeader col = (TypedColumnHeader)m_listView.Columns[m_sortColumnIndex];
                sortType = col.ColumnDataType;
            }

            // List.Sort is not stable, so rows with equal keys may change their relative order.
            sortWrapperList.Sort(0, sortWrapperList.Count, new ListViewItemComparer(m_ascending, sortType));
            // The wrappers still hold the ListViewItem objects, so the same objects are added back
            // after clearing.
            m_listView.Items.Clear();
            for (int j = 0; j < n; j++)
            {
                m_listView.Items.Add(sortWrapperList[j].SortItem);
            }
            m_listView.EndUpdate();
            m_listView.Refresh();
        }
    }

    /// <summary>
    /// Column header that records how its column's text is compared: typeof(int), typeof(DateTime),
    /// typeof(FileSizeString), or any other type for string order.
    /// </summary>
    public class TypedColumnHeader : ColumnHeader
    {
        private Type m_columnDataType;

        public TypedColumnHeader()
        {
            m_columnDataType = typeof(string);
        }

        public TypedColumnHeader(Type columnDataType)
        {
            m_columnDataType = columnDataType;
        }

        public Type ColumnDataType
        {
            get
            {
                return m_columnDataType;
            }
            set
            {
                m_columnDataType = value;
            }
        }
    }

    public class SortWrapper
    {
        private ListViewItem m_sortItem;
        private int m_sortColumn;

        public SortWrapper(ListViewItem item, int iColumn)
        {
            m_sortItem = item;
            m_sortColumn = iColumn;
        }

        public ListViewItem SortItem
        {
            get
            {
                return m_sortItem;
            }
        }

        public int SortColumn
        {
            get
            {
                return m_sortColumn;
            }
        }

        public string Text
        {
            get
            {
                // SubItems[0] is the item's own text, so column 0 sorts by the item text.
                return m_sortItem.SubItems[m_sortColumn].Text;
            }
        }
    }

    /// <summary>
    /// Compares two wrappers by their sort column's text, parsed according to the type given at
    /// construction, and negates the result for descending order.
    /// </summary>
    public class ListViewItemComparer : IComparer<SortWrapper>
    {
        private bool m_ascending;
        private Type m_sortType;

        public ListViewItemComparer()
        {
            m_ascending = true;
            m_sortType = typeof(string);
        }

        public ListViewItemComparer(bool ascending)
        {
            m_ascending = ascending;
            m_sortType = typeof(string);
        }

        public ListViewItemComparer(bool ascending, Type sortType)
        {
            m_ascending = ascending;
            m_sortType = sortType;
        }

        public int Compare(SortWrapper x, SortWrapper y)
        {
            string xText;
            string yText;
            xText = x.SortItem.SubItems[x.SortColumn].Text;
            yText = y.SortItem.SubItems[y.SortColumn].Text;

            
            // Text that is not an integer makes Convert.ToInt32 throw, and List.Sort passes that
            // on wrapped in InvalidOperationException.
            if (m_sortType == typeof(int))
            {
                int xiValue = System.Convert.ToInt32(xText);
                int yiValue = System.Convert.ToInt32(yText);
                // Ascending with values 7 and 12 gives -5, putting 7 first; descending turns it
                // into 5.
                return (xiValue - yiValue) * (m_ascending? 1:-1);
            }
            else if(m_sortType == typeof(DateTime))
	        {
                DateTime xDate = System.Convert.ToDateTime(xText);
                DateTime yDate = System.Convert.ToDateTime(yText);
                
                
                return xDate.CompareTo(yDate) * (m_ascending? 1:-1);
	        }
            else if(m_sortType == typeof(FileSizeString))
            {
                /// convert the file sizes to some normalized value
                long xFileSize = FileSizeString.GetFileByteSize(xText);
                
                // GetFileByteSize returns 0 for text it cannot parse, so such cells sort as zero
                // bytes.
                long yFileSize = FileSizeString.GetFileByteSize(yText);
                

                // Comparing bytes puts "900 Bytes" below "1.5 KB" (1536), although string order
                // would put it after.
                return xFileSize.CompareTo(yFileSize) * (m_ascending ? 1 : -1);
            }
            else // sort based on strings
            {
                // String.CompareTo uses culture-sensitive order, so in number-like text "10" sorts
                // before "9".
                return xText.CompareTo(yText) * (m_ascending ? 1 : -1);     
            }            
        }
    }
}
