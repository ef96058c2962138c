/*
 * Shows every bookmark known to BookmarkManager in a checkable two-column list that is filled
 * once, when the dialog is built. The Remove button's click handler collects the names of the
 * checked rows and passes them to BookmarkManager.RemoveBookmarks. After that, the button's
 * DialogResult closes the form with OK. Cancel or Escape closes the form without calling the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// Lists the bookmarks with a check box each; OK removes the checked ones, Cancel none.
    /// </summary>
    class BookmarkRemover : Form
    {
        private ListView m_bookmarks;

        public BookmarkRemover()
        {
            m_bookmarks = new ListView();
            m_bookmarks.View = View.Details;
            m_bookmarks.CheckBoxes = true;
            m_bookmarks.FullRowSelect = true;
            m_bookmarks.Location = new Point(12, 12);
            m_bookmarks.Size = new Size(396, 200);
            // The form's border is resizable, so the list stretches with it while the buttons stay
            // at the bottom right.
            m_bookmarks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_bookmarks.Columns.Add("Name", 120, HorizontalAlignment.Left);
            m_bookmarks.Columns.Add("Directory", 250, HorizontalAlignment.Left);
            // A snapshot: bookmarks added or removed while the dialog is open are not shown.
            foreach (DirectoryBookmark bm in BookmarkManager.Bookmarks)
            {
                ListViewItem item = new ListViewItem(new string[] { bm.Name, bm.Directory });
                // Only the name is kept with the row, so RemoveBookmarks identifies bookmarks by
                // name.
                item.Tag = bm.Name;
                m_bookmarks.Items.Add(item);
            }

            Button ok = new Button();
            ok.Text = "Remove";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(252, 222);
            ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // The handler runs on click, and the form then closes with the OK result set above;
            // Enter triggers it too through AcceptButton.
            ok.Click += new EventHandler(OnRemove);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(333, 222);
            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            this.Text = "Remove Bookmarks";
            this.ClientSize = new Size(420, 256);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.Controls.AddRange(new Control[] { m_bookmarks, ok, cancel });
        }

        /// <summary>
        /// Removes the checked bookmarks.
        /// </summary>
        private void OnRemove(object sender, EventArgs e)
        {
            // With nothing checked, RemoveBookmarks receives an empty array.
            List<string> names = new List<string>();
            foreach (ListViewItem item in m_bookmarks.CheckedItems)
            {
                names.Add((string)item.Tag);
            }
            BookmarkManager.RemoveBookmarks(names.ToArray());
        }
    }
}
