/*
 * Shows a small fixed-size dialog with one text box for a name. The OK and Cancel buttons close it
 * through their DialogResult values, without click handlers. The caller can pre-fill the box
 * through BookmarkName before showing the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// Asks for the name of a new bookmark; the caller reads BookmarkName when it returns OK.
    /// </summary>
    class BookmarkPrompt : Form
    {
        private TextBox m_name;

        public BookmarkPrompt()
        {
            Label label = new Label();
            label.Text = "Bookmark name:";
            label.Location = new Point(12, 12);
            label.AutoSize = true;

            m_name = new TextBox();
            m_name.Location = new Point(12, 32);
            m_name.Size = new Size(296, 20);

            Button ok = new Button();
            ok.Text = "OK";
            // When the form is shown with ShowDialog, clicking a button that has a DialogResult
            // closes the form and returns that result.
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(152, 64);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(233, 64);

            this.Text = "Add Bookmark";
            this.ClientSize = new Size(320, 98);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            // Enter acts as OK and Escape as Cancel, even while the text box has focus.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.Controls.AddRange(new Control[] { label, m_name, ok, cancel });
        }

        /// <summary>
        /// The name as typed.
        /// </summary>
        public string BookmarkName
        {
            get { return m_name.Text; }
            // No check is made here, so an empty or blank name is returned as it is after OK.
            set { m_name.Text = value; }
        }
    }
}
