namespace CalteBex.Gadgets.FileX 
{
    partial class FileXControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileXControl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.m_directoryTree = new System.Windows.Forms.TreeView();
            this.m_treeImages = new System.Windows.Forms.ImageList(this.components);
            this.m_fileView = new System.Windows.Forms.ListView();
            this.columnFileName = new CalteBex.Gadgets.TypedColumnHeader();
            this.columnFileType = new CalteBex.Gadgets.TypedColumnHeader();
            this.columnFileSize = new CalteBex.Gadgets.TypedColumnHeader();
            this.columnFileMode = new CalteBex.Gadgets.TypedColumnHeader();
            this.m_defImagesSmall = new System.Windows.Forms.ImageList(this.components);
            this.m_defImagesLarge = new System.Windows.Forms.ImageList(this.components);
            this.m_directoryScanner = new System.ComponentModel.BackgroundWorker();
            this.m_fileScanner = new System.ComponentModel.BackgroundWorker();
            this.m_driveScanner = new System.ComponentModel.BackgroundWorker();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.m_directoryTree);
            this.splitContainer1.Panel1MinSize = 1;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.m_fileView);
            this.splitContainer1.Panel2MinSize = 1;
            this.splitContainer1.Size = new System.Drawing.Size(304, 436);
            this.splitContainer1.SplitterDistance = 222;
            this.splitContainer1.TabIndex = 1;
            // 
            // m_directoryTree
            // 
            this.m_directoryTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_directoryTree.HideSelection = false;
            this.m_directoryTree.ImageIndex = 0;
            this.m_directoryTree.ImageList = this.m_treeImages;
            this.m_directoryTree.Location = new System.Drawing.Point(0, 0);
            this.m_directoryTree.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_directoryTree.Name = "m_directoryTree";
            this.m_directoryTree.SelectedImageIndex = 0;
            this.m_directoryTree.ShowNodeToolTips = true;
            this.m_directoryTree.Size = new System.Drawing.Size(304, 222);
            this.m_directoryTree.TabIndex = 0;
            this.m_directoryTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeDirectoryExpand);
            this.m_directoryTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterDirectorySelect);
            // 
            // m_treeImages
            // 
            this.m_treeImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_treeImages.ImageStream")));
            this.m_treeImages.TransparentColor = System.Drawing.Color.Transparent;
            this.m_treeImages.Images.SetKeyName(0, "Unknown 024 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(1, "NoRoot 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(2, "Removable2 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(3, "Fixed 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(4, "Networked 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(5, "CDRom 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(6, "RAM 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(7, "Floppy 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(8, "Removable 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(9, "MyComp 16x16, 8bpp.ico");
            this.m_treeImages.Images.SetKeyName(10, "FolderClosed");
            this.m_treeImages.Images.SetKeyName(11, "FolderOpened");
            this.m_treeImages.Images.SetKeyName(12, "MyDocs");
            // 
            // m_fileView
            // 
            this.m_fileView.AllowColumnReorder = true;
            this.m_fileView.AllowDrop = true;
            this.m_fileView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnFileName,
            this.columnFileType,
            this.columnFileSize,
            this.columnFileMode});
            this.m_fileView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_fileView.Location = new System.Drawing.Point(0, 0);
            this.m_fileView.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.m_fileView.Name = "m_fileView";
            this.m_fileView.ShowItemToolTips = true;
            this.m_fileView.Size = new System.Drawing.Size(304, 210);
            this.m_fileView.SmallImageList = this.m_treeImages;
            this.m_fileView.TabIndex = 0;
            this.m_fileView.UseCompatibleStateImageBehavior = false;
            this.m_fileView.View = System.Windows.Forms.View.Details;
            this.m_fileView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnFileViewDoubleClick);
            this.m_fileView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnFileViewClick);
            this.m_fileView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFileViewKeyDown);
            this.m_fileView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.m_fileView_ColumnClick);
            this.m_fileView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnFileViewItemDragged);
            // 
            // columnFileName
            // 
            this.columnFileName.Text = "Name";
            this.columnFileName.Width = 100;
            // 
            // columnFileType
            // 
            this.columnFileType.Text = "Type";
            this.columnFileType.Width = 100;
            // 
            // columnFileSize
            // 
            this.columnFileSize.Text = "Size";
            // 
            // columnFileMode
            // 
            this.columnFileMode.Text = "Modified";
            this.columnFileMode.Width = 100;
            // 
            // m_defImagesSmall
            // 
            this.m_defImagesSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_defImagesSmall.ImageStream")));
            this.m_defImagesSmall.TransparentColor = System.Drawing.Color.Transparent;
            this.m_defImagesSmall.Images.SetKeyName(0, "-none-");
            this.m_defImagesSmall.Images.SetKeyName(1, ".exe");
            this.m_defImagesSmall.Images.SetKeyName(2, ".ico");
            // 
            // m_defImagesLarge
            // 
            this.m_defImagesLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_defImagesLarge.ImageStream")));
            this.m_defImagesLarge.TransparentColor = System.Drawing.Color.Transparent;
            this.m_defImagesLarge.Images.SetKeyName(0, "-none-");
            this.m_defImagesLarge.Images.SetKeyName(1, ".exe");
            this.m_defImagesLarge.Images.SetKeyName(2, ".ico");
            // 
            // m_directoryScanner
            // 
            this.m_directoryScanner.WorkerSupportsCancellation = true;
            this.m_directoryScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DirScanner_Scan);
            this.m_directoryScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.DirScanner_Completed);
            // 
            // m_fileScanner
            // 
            this.m_fileScanner.WorkerReportsProgress = true;
            this.m_fileScanner.WorkerSupportsCancellation = true;
            this.m_fileScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.FileScanner_Scan);
            this.m_fileScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.FileScanner_Completed);
            this.m_fileScanner.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.FileScanner_Progress);
            // 
            // m_driveScanner
            // 
            this.m_driveScanner.WorkerReportsProgress = true;
            this.m_driveScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DriveScanner_Scan);
            this.m_driveScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.DriveScanner_Completed);
            this.m_driveScanner.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.DriveScanner_Progress);
            // 
            // FileXControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Controls.Add(this.splitContainer1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "FileXControl";
            this.Size = new System.Drawing.Size(304, 436);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView m_directoryTree;
        private System.Windows.Forms.ListView m_fileView;
        private System.Windows.Forms.ImageList m_treeImages;
        private CalteBex.Gadgets.TypedColumnHeader columnFileName;
        private CalteBex.Gadgets.TypedColumnHeader columnFileType;
        private CalteBex.Gadgets.TypedColumnHeader columnFileSize;
        private CalteBex.Gadgets.TypedColumnHeader columnFileMode;
        private System.Windows.Forms.ImageList m_defImagesSmall;
        private System.Windows.Forms.ImageList m_defImagesLarge;
        private System.ComponentModel.BackgroundWorker m_directoryScanner;
        private System.ComponentModel.BackgroundWorker m_fileScanner;
        private System.ComponentModel.BackgroundWorker m_driveScanner;
    }
}
