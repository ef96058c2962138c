namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
    partial class MyControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Splitter = new System.Windows.Forms.SplitContainer();
            this.ListDetails = new System.Windows.Forms.ListView();
            this.ColumnFormat = new System.Windows.Forms.ColumnHeader();
            this.ColumnDataType = new System.Windows.Forms.ColumnHeader();
            this.ColumnSize = new System.Windows.Forms.ColumnHeader();
            this.TextValue = new System.Windows.Forms.TextBox();
            this.Splitter.Panel1.SuspendLayout();
            this.Splitter.Panel2.SuspendLayout();
            this.Splitter.SuspendLayout();
            this.SuspendLayout();
            // 
            // Splitter
            // 
            this.Splitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Splitter.Location = new System.Drawing.Point(0, 0);
            this.Splitter.Name = "Splitter";
            this.Splitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // Splitter.Panel1
            // 
            this.Splitter.Panel1.Controls.Add(this.ListDetails);
            // 
            // Splitter.Panel2
            // 
            this.Splitter.Panel2.Controls.Add(this.TextValue);
            this.Splitter.Size = new System.Drawing.Size(307, 451);
            this.Splitter.SplitterDistance = 169;
            this.Splitter.SplitterWidth = 6;
            this.Splitter.TabIndex = 1;
            // 
            // ListDetails
            // 
            this.ListDetails.AllowDrop = true;
            this.ListDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ListDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnFormat,
            this.ColumnDataType,
            this.ColumnSize});
            this.ListDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ListDetails.FullRowSelect = true;
            this.ListDetails.GridLines = true;
            this.ListDetails.HideSelection = false;
            this.ListDetails.LabelWrap = false;
            this.ListDetails.Location = new System.Drawing.Point(0, 0);
            this.ListDetails.MultiSelect = false;
            this.ListDetails.Name = "ListDetails";
            this.ListDetails.ShowItemToolTips = true;
            this.ListDetails.Size = new System.Drawing.Size(307, 169);
            this.ListDetails.TabIndex = 2;
            this.ListDetails.UseCompatibleStateImageBehavior = false;
            this.ListDetails.View = System.Windows.Forms.View.Details;
            this.ListDetails.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListDetails_DragEnter);
            this.ListDetails.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListDetails_DragDrop);
            this.ListDetails.DoubleClick += new System.EventHandler(this.ListDetails_DoubleClick);
            this.ListDetails.SelectedIndexChanged += new System.EventHandler(this.ListDetails_SelectedIndexChanged);
            this.ListDetails.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ListDetails_MouseUp);
            // 
            // ColumnFormat
            // 
            this.ColumnFormat.Text = "Format";
            this.ColumnFormat.Width = 150;
            // 
            // ColumnDataType
            // 
            this.ColumnDataType.Text = "Data Type";
            this.ColumnDataType.Width = 200;
            // 
            // ColumnSize
            // 
            this.ColumnSize.Text = "Size";
            // 
            // TextValue
            // 
            this.TextValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TextValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextValue.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TextValue.Location = new System.Drawing.Point(0, 0);
            this.TextValue.Multiline = true;
            this.TextValue.Name = "TextValue";
            this.TextValue.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.TextValue.Size = new System.Drawing.Size(307, 276);
            this.TextValue.TabIndex = 0;
            this.TextValue.WordWrap = false;
            this.TextValue.AllowDrop = true;
            this.TextValue.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextValue_DragDrop);
            this.TextValue.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextValue_DragEnter);
            // 
            // MyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Controls.Add(this.Splitter);
            this.Name = "MyControl";
            this.Size = new System.Drawing.Size(307, 451);
            this.Splitter.Panel1.ResumeLayout(false);
            this.Splitter.Panel2.ResumeLayout(false);
            this.Splitter.Panel2.PerformLayout();
            this.Splitter.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer Splitter;
        private System.Windows.Forms.ListView ListDetails;
        private System.Windows.Forms.ColumnHeader ColumnFormat;
        private System.Windows.Forms.TextBox TextValue;
        private System.Windows.Forms.ColumnHeader ColumnDataType;
        private System.Windows.Forms.ColumnHeader ColumnSize;
    }
}
