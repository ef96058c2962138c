using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// Saves and restores the width and display order of a ListView's columns as an XML string of
    /// ListViewColumn entries.
    /// </summary>
    public class ListViewSettings
    {
        private ListView m_listView;

        public ListViewSettings(ListView listView)
        {
            if (listView == null)
            {
                throw new System.ArgumentNullException("listView", "The ListView may not be null");
            }
            m_listView = listView;
        }

        /// <summary>
        /// Header, width and display index of every column, in column order.
        /// </summary>
        public string SerializeColumnData()
        {
            List<ListViewColumn> columns = new List<ListViewColumn>();
            foreach (ColumnHeader col in m_listView.Columns)
            {
                columns.Add(new ListViewColumn(col.Text, col.Width, col.DisplayIndex));
            }
            return new XMLSerialization<List<ListViewColumn>>().SerializeObject(columns);
        }

        /// <summary>
        /// Columns are matched by header; entries with an unknown header or an order out of range
        /// are skipped, and null or unreadable data changes nothing.
        /// </summary>
        public void DeserializeColumnData(string data)
        {
            if (data == null)
                return;

            List<ListViewColumn> columns = new XMLSerialization<List<ListViewColumn>>().DeserializeObject(data);
            if (columns == null)
                return;

            // Placing the columns in ascending display order keeps each earlier placement.
            columns.Sort((x, y) => x.order.CompareTo(y.order));

            m_listView.BeginUpdate();
            foreach (ListViewColumn saved in columns)
            {
                foreach (ColumnHeader col in m_listView.Columns)
                {
                    if (col.Text == saved.header && saved.order >= 0 && saved.order < m_listView.Columns.Count)
                    {
                        col.Width = saved.width;
                        col.DisplayIndex = saved.order;
                        break;
                    }
                }
            }
            m_listView.EndUpdate();
        }
    }
}
