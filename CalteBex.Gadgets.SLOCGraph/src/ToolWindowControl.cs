using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

using EnvDTE;
using ZedGraph;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using CalteBex.Logging;

namespace CalteBex.Gadgets.SLOCGraph
{
    /// <summary>
    /// Contains the visual layout for the SLOCGraph tool window.
    /// </summary>
    /// <remarks>
    /// The usercontrol is hosted in the ToolWindowPane.
    /// </remarks>
    public class ToolWindowControl : UserControl
    {
        /// <summary>
        /// Progress bar control, hosted on the toolwindow, for showing SLOC parser progress.
        /// </summary>
        private System.Windows.Forms.ProgressBar m_progressBar;

        /// <summary>
        /// Background worker for the Scan Project->Category menu option
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_ProjectScanner;

        /// <summary>
        /// Background worker for the Scan Solution->Category menu option
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_SolutionScanner;

        private ZedGraph.ZedGraphControl zedGraphControl1;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Background worker for the Scan File menu option
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_FileScanner;

        /// <summary>
        /// Lines stats for processing progress reporting that we only want to dislay
        /// for the current file. 
        /// </summary>
        private int m_TotalLines, m_CodeLines, m_WhiteLines, m_CommentLines;


        /// <summary>
        /// Grand total lines for whole progress.
        /// </summary>
        private int m_GrandTotalLines, m_GrandCodeLines, m_GrandWhiteLines, m_GrandCommentLines;


        /// <summary>
        /// Total number of files scanned.
        /// </summary>
        private int m_TotalFiles;

        /// <summary>
        /// Status bar progess indicator.
        /// </summary>
        uint statusCookie;

        /// <summary>
        /// IDE status bar service.
        /// </summary>
        private IVsStatusbar m_statBar;

        /// <summary>
        /// List of solution files to scan.
        /// </summary>
        private List<string> m_SolutionFiles;

        /// <summary>
        /// Saves the scan's result message: the second title line, or the error shown in place of
        /// the chart (empty before background work is started).
        /// </summary>
        private string _resultMsg;

        /// <summary>
        /// The report title (depends on whether we's scanning one file, project, or whole solution).
        /// </summary>
        private string _rptTitle;

        /// <summary>
        /// Constructor creates new user control for slocGraphWhidbey.
        /// </summary>
        public ToolWindowControl()
        {
            this.InitializeComponent();
            // The bar stays hidden until PrepareToScan shows it for a scan.
            m_progressBar.Visible = false;
            InitBlankGraph();
        }


        /// <summary>
        /// Define shutdown code for this user control.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Processes mnemonic characters for the controls hosted in this tool window.
        /// </summary>
        /// <param name="charCode"></param>
        /// <returns></returns>
        protected override bool ProcessDialogChar(char charCode)
        {
            // If we're the top-level form or control, we need to do the mnemonic handling
            if (charCode != ' ' && ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }

        /// <summary>
        /// Creates and lays out the graph, the progress bar and the background scanners.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.m_SolutionScanner = new System.ComponentModel.BackgroundWorker();
            this.zedGraphControl1 = new ZedGraph.ZedGraphControl();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_ProjectScanner = new System.ComponentModel.BackgroundWorker();
            this.m_FileScanner = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // m_SolutionScanner
            // 
            this.m_SolutionScanner.WorkerReportsProgress = true;
            this.m_SolutionScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.SolutionScanner_Scan);
            this.m_SolutionScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.SolutionScanner_Finished);
            this.m_SolutionScanner.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.SolutionScanner_Progress);
            // 
            // zedGraphControl1
            // 
            this.zedGraphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGraphControl1.EditButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControl1.EditModifierKeys = System.Windows.Forms.Keys.Alt;
            this.zedGraphControl1.IsAutoScrollRange = false;
            this.zedGraphControl1.IsEnableHEdit = false;
            this.zedGraphControl1.IsEnableHPan = true;
            this.zedGraphControl1.IsEnableHZoom = true;
            this.zedGraphControl1.IsEnableVEdit = false;
            this.zedGraphControl1.IsEnableVPan = true;
            this.zedGraphControl1.IsEnableVZoom = true;
            this.zedGraphControl1.IsPrintFillPage = true;
            this.zedGraphControl1.IsPrintKeepAspectRatio = true;
            this.zedGraphControl1.IsScrollY2 = false;
            this.zedGraphControl1.IsShowContextMenu = true;
            this.zedGraphControl1.IsShowCopyMessage = true;
            this.zedGraphControl1.IsShowCursorValues = false;
            this.zedGraphControl1.IsShowHScrollBar = false;
            this.zedGraphControl1.IsShowPointValues = false;
            this.zedGraphControl1.IsShowVScrollBar = false;
            this.zedGraphControl1.IsSynchronizeXAxes = false;
            this.zedGraphControl1.IsSynchronizeYAxes = false;
            this.zedGraphControl1.IsZoomOnMouseCenter = false;
            this.zedGraphControl1.LinkButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControl1.LinkModifierKeys = System.Windows.Forms.Keys.Alt;
            this.zedGraphControl1.Location = new System.Drawing.Point(0, 0);
            this.zedGraphControl1.Margin = new System.Windows.Forms.Padding(4);
            this.zedGraphControl1.Name = "zedGraphControl1";
            this.zedGraphControl1.PanButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControl1.PanButtons2 = System.Windows.Forms.MouseButtons.Middle;
            this.zedGraphControl1.PanModifierKeys = System.Windows.Forms.Keys.Shift;
            this.zedGraphControl1.PanModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControl1.PointDateFormat = "g";
            this.zedGraphControl1.PointValueFormat = "G";
            this.zedGraphControl1.ScrollMaxX = 0;
            this.zedGraphControl1.ScrollMaxY = 0;
            this.zedGraphControl1.ScrollMaxY2 = 0;
            this.zedGraphControl1.ScrollMinX = 0;
            this.zedGraphControl1.ScrollMinY = 0;
            this.zedGraphControl1.ScrollMinY2 = 0;
            this.zedGraphControl1.Size = new System.Drawing.Size(479, 347);
            this.zedGraphControl1.TabIndex = 3;
            this.zedGraphControl1.ZoomButtons = System.Windows.Forms.MouseButtons.Left;
            this.zedGraphControl1.ZoomButtons2 = System.Windows.Forms.MouseButtons.None;
            this.zedGraphControl1.ZoomModifierKeys = System.Windows.Forms.Keys.None;
            this.zedGraphControl1.ZoomModifierKeys2 = System.Windows.Forms.Keys.None;
            this.zedGraphControl1.ZoomStepFraction = 0.1;
            // 
            // m_progressBar
            // 
            this.m_progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_progressBar.Location = new System.Drawing.Point(0, 347);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(479, 20);
            this.m_progressBar.TabIndex = 4;
            // 
            // m_ProjectScanner
            // 
            this.m_ProjectScanner.WorkerReportsProgress = true;
            this.m_ProjectScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ProjectScanner_Scan);
            this.m_ProjectScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.SolutionScanner_Finished);
            this.m_ProjectScanner.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.SolutionScanner_Progress);
            // 
            // m_FileScanner
            // 
            this.m_FileScanner.DoWork += new System.ComponentModel.DoWorkEventHandler(this.FileScanner_Scan);
            this.m_FileScanner.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.SolutionScanner_Finished);

            // ToolWindowControl
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.zedGraphControl1);
            this.Controls.Add(this.m_progressBar);
            this.Name = "ToolWindowControl";
            this.Size = new System.Drawing.Size(479, 367);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Initialize the graph.  The ZedGraph interface Project Reference MUST already have been added.
        /// </summary>
        private void InitBlankGraph()
        {
            // Start from an empty curve list so the pane shows only the title and background.
            GraphPane pane = this.zedGraphControl1.GraphPane;
            pane.CurveList.Clear();           

            pane.Title.Text = "SLOC Report";
            
            pane.Title.FontSpec = new FontSpec("Arial", 16, Color.Black, true, false, false);
            pane.Title.FontSpec.IsAntiAlias = true;
            pane.Title.FontSpec.Fill.Type = FillType.None;
            pane.Title.FontSpec.Border.IsVisible = false;
            pane.Title.FontSpec.DropShadowColor = Color.WhiteSmoke;
            pane.Title.FontSpec.DropShadowOffset = 2.5f;
            
            pane.XAxis.IsVisible = false;
            pane.YAxis.IsVisible = false;
            pane.Chart.Border.IsVisible = false;

            pane.Fill = new Fill( Color.GhostWhite, Color.Gainsboro, 45.0f );
            pane.Chart.Fill.Type = FillType.None;
            // Recalculate the pane layout before the control is redrawn.
            this.zedGraphControl1.AxisChange();
            this.Refresh();
        }

        /// <summary>
        /// Run a scan on the whole solution.
        /// </summary>
        /// <param name="sln">The current Solution object the environment has a reference to.</param>
        internal void ShowFullReport( Solution sln )
        {
            PrepareToScan();
            string solutionName = "";
            Property  itm;
            try
            {
                itm = sln.Properties.Item( "Name" );
                // With no Name property, the title is built with an empty solution name.
                if (itm != null)
                    solutionName = itm.Value.ToString();
            }
            catch (Exception ex)
            {
                // The scan still starts. Only the report title falls back.
                solutionName = "[No Solution]";
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
                SELogging.Write( "Solution not valid for SLOC parsing", SELoggingPriority.Warning );
            }
            _rptTitle = string.Format( "Solution {0} SLOC Report", solutionName );
            m_SolutionScanner.RunWorkerAsync( sln );
        }

        /// <summary>
        /// Run a scan on the currently selected project.
        /// </summary>
        /// <param name="projToScan"></param>
        internal void ScanOneProject( Project projToScan )
        {
            PrepareToScan();
            if (null != projToScan)
            {
                _rptTitle = string.Format( "Project {0} SLOC Report", projToScan.Name );
                m_ProjectScanner.RunWorkerAsync( projToScan );
            }
            else
                ShowScanError( "No project selected" );
        }

        /// <summary>
        /// Run a scan on the currently selected file.
        /// </summary>
        /// <param name="filePath"></param>
        internal void ScanOneFile( string filePath )
        {
            PrepareToScan();
            // ScanOneFile checks that the file exists here, and the worker checks again before
            // parsing.
            if ((null != filePath) && File.Exists( filePath ))
            {
                _rptTitle = "SLOC Report for";
                m_FileScanner.RunWorkerAsync( filePath );
            }
            else
                ShowScanError( "Could not scan selected file." );
        }

        /// <summary>
        /// Initializes all the things that are the same regardless of scan scope.
        /// </summary>
        private void PrepareToScan()
        {
            // The workers write _resultMsg and the completion handler reads it, so stale text from
            // the last scan is cleared first.
            _resultMsg = "";
            m_progressBar.Visible = true;
        }

        /// <summary>
        /// Accumulates whitespace lines.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="numLines"></param>
        private void prs_OnEndWhitespace( string filePath, int numLines )
        {
            // A parser may report several whitespace runs per file, so counts are added, not
            // assigned.
            m_WhiteLines += numLines;
        }

        /// <summary>
        /// Accumulates comment lines.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="numLines"></param>
        private void prs_OnEndComment( string filePath, int numLines )
        {
            // Several comment runs per file are summed.
            m_CommentLines += numLines;
        }

        /// <summary>
        /// Accumulates code lines.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="numLines"></param>
        private void prs_OnEndCode( string filePath, int numLines )
        {
            // Several code runs per file are summed.
            m_CodeLines += numLines;
        }

        /// <summary>
        /// Finishes off by accumulating this file's local subtotals into the grand totals.
        /// </summary>
        /// <param name="filePath"></param>
        private void prs_OnEndFile( string filePath, int numLines )
        {
            // OnEndFile carries the whole line count for the file, so it is assigned rather than
            // added. The per-file counters were zeroed before this parse, so adding them here
            // folds exactly one file into the grand totals. A file whose parser never raises
            // OnEndFile adds nothing to any grand total.
            m_TotalLines = numLines;
            m_GrandTotalLines += m_TotalLines;
            m_GrandCommentLines += m_CommentLines;
            m_GrandCodeLines += m_CodeLines;
            m_GrandWhiteLines += m_WhiteLines;
        }

        /// <summary>
        /// Collects each file path found by the solution walker.
        /// </summary>
        /// <param name="filePath"></param>
        private void slnWalk_OnSolutionFile( string filePath )
        {
            // Raised by the walker during WalkSolution or WalkOneProject, so it runs on the worker
            // thread.
            m_SolutionFiles.Add( filePath );
        }

        /// <summary>
        /// Worker thread run to calc SLOC of a single file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileScanner_Scan( object sender, DoWorkEventArgs e )
        {
            string localFile = e.Argument.ToString();

            // Clear and initialize vars.
            m_GrandTotalLines = m_GrandCodeLines = m_GrandWhiteLines = m_GrandCommentLines = 0;
            // The grand totals are instance fields shared by all three scanners, so each scan
            // starts them from zero.
            m_TotalFiles = 0;

            if ((null != localFile) && File.Exists( localFile ) )
            {
                m_TotalFiles = 1;
                m_TotalLines = m_CodeLines = m_WhiteLines = m_CommentLines = 0;
                Parser prs = Parser.CreateParser( localFile );

                // A null parser means no parser exists for this file's extension, per the message
                // below.
                if (null != prs)
                {
                    prs.OnEndCode += new CodeStatCallback( prs_OnEndCode );
                    prs.OnEndComment += new CodeStatCallback( prs_OnEndComment );
                    prs.OnEndWhitespace += new CodeStatCallback( prs_OnEndWhitespace );
                    prs.OnEndFile += new CodeStatCallback( prs_OnEndFile );
                    prs.Parse();

                    // Here the second title line completes the "SLOC Report for" title set by
                    // ScanOneFile.
                    _resultMsg = Path.GetFileName( localFile );
                    e.Result = true;
                    return;
                } // if we got a parser
                else
                    _resultMsg = "No code parser defined for that file extension.";
            }
            else
                _resultMsg = "Could not scan selected file";
            // Reached only when no parse happened. The success path returned above.
            e.Result = false;

        }

        /// <summary>
        /// Worker thread run to calc SLOC of a selected project.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectScanner_Scan( object sender, DoWorkEventArgs e )
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Project proj = e.Argument as Project;

            // Clear and initialize vars.
            m_GrandTotalLines = m_GrandCodeLines = m_GrandWhiteLines = m_GrandCommentLines = 0;
            m_TotalFiles = 0;
            // Zeroing the cookie makes the first progress report open a fresh status bar progress
            // session.
            statusCookie = 0;

            // I think it's better not to reallocate this every time.
            if (null == m_SolutionFiles)
                m_SolutionFiles = new List<string>( 10 );
            else
                m_SolutionFiles.Clear();

            e.Result = false;
            SolutionWalker walk = new SolutionWalker();
            walk.OnSolutionFile += new SolutionWalkerFileEventHandler( slnWalk_OnSolutionFile );
            // Report 5 before walking the project and 10 after, leaving 90 for the per-file steps.
            worker.ReportProgress( 5, "Reading project files..." );
            if (walk.WalkOneProject( proj ))
            {
                // An empty project would make the progress step below a division by zero.
                if (m_SolutionFiles.Count > 0)
                {
                    worker.ReportProgress( 10, "Reading project files..." );
                    m_TotalFiles = m_SolutionFiles.Count;
                    int goodFiles = 0;
                    // Progress sits at 10 once the files are listed, and the remaining 90 is split
                    // evenly across them. For example, with 3 files each step is 30, giving 40, 70
                    // and 100. The Count > 0 check above keeps this division finite.
                    float pctInc = (90.0f / m_TotalFiles);
                    float pctDone = 10.0f;
                    foreach (string url in m_SolutionFiles)
                    {
                        // Zero the per-file counters before each file, because prs_OnEndFile adds
                        // them to the grand totals as they stand.
                        m_TotalLines = m_CodeLines = m_WhiteLines = m_CommentLines = 0;
                        Parser prs = Parser.CreateParser( url );
                        if (null != prs)
                        {
                            // Only files that get a parser count as good. m_TotalFiles also
                            // includes files with no parser, so the summary can read, for example,
                            // "Scanned 7 of 9".
                            ++goodFiles;
                            prs.OnEndCode += new CodeStatCallback( prs_OnEndCode );
                            prs.OnEndComment += new CodeStatCallback( prs_OnEndComment );
                            prs.OnEndWhitespace += new CodeStatCallback( prs_OnEndWhitespace );
                            prs.OnEndFile += new CodeStatCallback( prs_OnEndFile );
                            prs.Parse();
                        }
                        pctDone += pctInc;
                        // The file path becomes the status bar text for this step.
                        worker.ReportProgress( (int)pctDone, url );
                    } // foreach Solution file uniquename
                    _resultMsg = string.Format("Scanned {0} of {1} project files", goodFiles, m_TotalFiles);
                    e.Result = true;
                } // if we got at least one file name
                else
                    _resultMsg = "No code files found to scan";
            }
            else
                _resultMsg = "Could not scan the selected project.";
        }

        /// <summary>
        /// Worker thread run to calc SLOC of a whole solution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SolutionScanner_Scan( object sender, DoWorkEventArgs e )
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Solution solution = e.Argument as Solution;

            // Clear and initialize vars.
            m_GrandTotalLines = m_GrandCodeLines = m_GrandWhiteLines = m_GrandCommentLines = 0;
            m_TotalFiles = 0;
            // Zeroing the cookie makes the first progress report open a fresh status bar progress
            // session.
            statusCookie = 0;

            // I think it's better not to reallocate this every time.
            if (null == m_SolutionFiles)
                m_SolutionFiles = new List<string>( 10 );
            else
                m_SolutionFiles.Clear();

            e.Result = false;
            SolutionWalker walk = new SolutionWalker( solution );
            walk.OnSolutionFile += new SolutionWalkerFileEventHandler( slnWalk_OnSolutionFile );

            worker.ReportProgress( 5, "Reading project files..." );
            if (walk.WalkSolution())
            {
                // An empty solution would make the progress step below a division by zero.
                if (m_SolutionFiles.Count > 0)
                {
                    worker.ReportProgress( 10, "Reading project files..." );
                    m_TotalFiles = m_SolutionFiles.Count;
                    int goodFiles = 0;
                    // Same split as the project scan: 10 already reported, and 90 shared across
                    // the files. For example, 3 files report 40, 70 and 100.
                    float pctInc = 90.0f / m_TotalFiles;
                    float pctDone = 10.0f;
                    foreach (string url in m_SolutionFiles)
                    {
                        // Zero the per-file counters before each file, because prs_OnEndFile adds
                        // them to the grand totals as they stand.
                        m_TotalLines = m_CodeLines = m_WhiteLines = m_CommentLines = 0;
                        Parser prs = Parser.CreateParser( url );
                        if (null != prs)
                        {
                            // Only files with a parser count as good. Files with no parser still
                            // advance progress.
                            ++goodFiles;
                            prs.OnEndCode += new CodeStatCallback( prs_OnEndCode );
                            prs.OnEndComment += new CodeStatCallback( prs_OnEndComment );
                            prs.OnEndWhitespace += new CodeStatCallback( prs_OnEndWhitespace );
                            prs.OnEndFile += new CodeStatCallback( prs_OnEndFile );
                            prs.Parse();
                        }
                        pctDone += pctInc;
                        worker.ReportProgress( (int)pctDone, url );
                    } // foreach Solution file uniquename
                    _resultMsg = string.Format("Scanned {0} of {1} solution files", goodFiles, m_TotalFiles);
                    e.Result = true;
                } // if we got at least one SLN file
                else
                    _resultMsg = "No code files found to scan";
            }
            else
                _resultMsg = "No solution available to scan";
        }

        /// <summary>
        /// Update the progress bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SolutionScanner_Progress( object sender, ProgressChangedEventArgs e )
        {
            if (null == m_statBar)
                m_statBar = (Package.GetGlobalService( typeof( SVsStatusbar ) ) as IVsStatusbar);
            // Cookie 0 means no status bar progress session is open. This first call opens one,
            // and Progress writes the new cookie back through ref.
            if ((null != m_statBar) && (0 == statusCookie))
                m_statBar.Progress( ref statusCookie, 1, null, 0, 100 );

            int val = e.ProgressPercentage;
            // Every ReportProgress call here passes a string: a stage message or a file path. A
            // null UserState would throw on ToString.
            string txt = e.UserState.ToString();

            if ((null != m_statBar) && (0 != statusCookie))
                m_statBar.Progress( ref statusCookie, 1, txt, (uint)val, 100 );

            // The progress bar keeps its default 0 to 100 range, and the values reported stay
            // inside it.
            m_progressBar.Value = val;
        }

        /// <summary>
        /// Graph the results.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SolutionScanner_Finished( object sender, RunWorkerCompletedEventArgs e )
        {
            m_progressBar.Visible = false;
            // Reset so the next scan's bar starts empty.
            m_progressBar.Value = 0;
            string retTitle = "No files to scan";
            // Every DoWork handler wired to this method must leave a bool in e.Result on every
            // path that does not throw. This cast relies on that; a run that threw has no result.
            bool runOK = e.Error == null && (bool)e.Result;
            if (runOK)
            {
                // The subtitle is the file name for a single-file scan, or the "Scanned x of y"
                // summary for a project or solution.
                retTitle = string.Format("{0} \r\n {1}", _rptTitle, _resultMsg);

                GraphPane pane = this.zedGraphControl1.GraphPane;
                pane.CurveList.Clear();
                // Clear the earlier total-lines text so repeated scans don't stack copies of it.
                pane.GraphObjList.Clear();

                CreateChartTitle( pane, retTitle );

                pane.Legend.IsHStack = false;
                pane.Legend.Position = LegendPos.BottomFlushLeft;

                pane.Fill = new Fill( Color.GhostWhite, Color.Gainsboro, 45.0f );
                pane.Chart.Fill.Type = FillType.None;

                CreatePieSlice( pane, "Code", m_GrandCodeLines, Color.SlateBlue, Color.DarkSlateBlue );
                CreatePieSlice( pane, "Comments", m_GrandCommentLines, Color.LightCoral, Color.DarkRed );
                CreatePieSlice( pane, "Whitespace", m_GrandWhiteLines, Color.AntiqueWhite, Color.PapayaWhip );
                    
                // "n0" adds group separators in the current culture. For example, 12345 shows as
                // "12,345" under en-US.
                string strTotalLines = string.Format("Total lines: {0:n0}", m_GrandTotalLines);
                // Pane-fraction coordinates: 0.5 centres the text horizontally, and 0.95 puts its
                // bottom edge near the pane's bottom.
                TextObj text = new TextObj(strTotalLines, 0.5F, 0.95F, CoordType.PaneFraction);
                text.Location.AlignH = AlignH.Center;
                text.Location.AlignV = AlignV.Bottom;
                text.FontSpec.Family = "Arial";
                text.FontSpec.Size = 14;
                text.FontSpec.IsBold = true;
                text.FontSpec.Border.IsVisible = false;
                text.FontSpec.Fill.Type = FillType.None;
                text.FontSpec.StringAlignment = StringAlignment.Center;
                pane.GraphObjList.Add( text );

                // Recalculate the pane layout after the slices are added, before redrawing.
                this.zedGraphControl1.AxisChange();
                this.Refresh();
            }
            else
                ShowScanError( e.Error == null ? _resultMsg : e.Error.Message );

            // m_statBar is only obtained in the progress handler. The file scanner reports no
            // progress, so a single-file scan reaches here without it unless an earlier scan left
            // it set.
            if (null != m_statBar)
            {
                // On failure retTitle keeps its fixed text, while the chart title shows _resultMsg.
                m_statBar.SetText( retTitle );
                if (0 != statusCookie)              
                {
                    // Passing 0 for in-progress ends the status bar session. Dropping the service
                    // reference and the cookie makes the next scan's first progress report start
                    // over.
                    m_statBar.Progress( ref statusCookie, 0, "", 0, 0 );
                    m_statBar = null;
                    statusCookie = 0;
                }
            }
        }

        /// <summary>
        /// Creates the parts of a pie chart.
        /// </summary>
        /// <param name="pane"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="startColor"></param>
        /// <param name="endColor"></param>
        /// <returns></returns>
        private PieItem CreatePieSlice(GraphPane pane, string name, int value, Color startColor, Color endColor) 
        {
            FontSpec labelFont;
            
            labelFont = new FontSpec("Arial", 10, Color.Black, true, false, false);
            labelFont.Fill.Type = FillType.None;
            labelFont.IsAntiAlias = true;
            labelFont.Border.IsVisible = false;

            PieItem curveItem = pane.AddPieSlice(value, startColor, endColor, .3F, .05, name);
            curveItem.Border.Width = 2;
            
            curveItem.LabelType = PieLabelType.Name_Value_Percent;
            curveItem.Label.FontSpec = labelFont;
            
            curveItem.LabelDetail.IsClippedToChartRect = false;
            curveItem.LabelDetail.FontSpec.StringAlignment = StringAlignment.Center;
            curveItem.LabelDetail.FontSpec.Fill.Type = FillType.None;
            curveItem.LabelDetail.FontSpec.IsAntiAlias = true;
            curveItem.LabelDetail.FontSpec.Border.IsVisible = false;
            curveItem.LabelDetail.FontSpec.IsBold = true;
            curveItem.LabelDetail.FontSpec.Family = "Arial";
            curveItem.LabelDetail.FontSpec.Size = 12;
            return curveItem;
        }

        private void CreateChartTitle(GraphPane pn, string title)
        {
            pn.Title.Text = title;
            // The FontSpec is replaced on each call, so styling never depends on whatever the pane
            // held before.
            pn.Title.FontSpec = new FontSpec("Arial", 16, Color.Black, true, false, false);
            pn.Title.FontSpec.IsAntiAlias = true;
            pn.Title.FontSpec.Fill.Type = FillType.None;
            pn.Title.FontSpec.Border.IsVisible = false;
            pn.Title.FontSpec.DropShadowColor = Color.WhiteSmoke;
            pn.Title.FontSpec.DropShadowOffset = 2.5f;	
        }

        /// <summary>
        /// Shows last error message.
        /// </summary>
        /// <param name="err"></param>
        internal void ShowScanError( string err )
        {
            m_progressBar.Visible = false;

            GraphPane pane = this.zedGraphControl1.GraphPane;
            pane.CurveList.Clear();
            pane.GraphObjList.Clear();

            CreateChartTitle( pane, err );
            this.Refresh();
        }
    }

    /// <summary>
    /// Callback raised by a parser with the number of lines of one kind found in a file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="numLines"></param>
    public delegate void CodeStatCallback(string filePath, int numLines);
}
