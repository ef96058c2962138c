using System;
using System.Diagnostics;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

using DTE = EnvDTE;
using DTE80 = EnvDTE80;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// Receives the path of a single file.
    /// </summary>
    public delegate void SolutionWalkerFileEventHandler(string filePath);

    /// <summary>
    /// This class provides APIs for iterating the currently loaded solution and report
    /// to the client the files of the code.  It is designed to walk the tree
    /// and send back paths/info to the client in the order that the tree is walked.  In other words,
    /// it does not make the order of the files loaded into the calling program alphabetical.  
    /// (It has to get this info from somewhere else.)
    /// </summary>
    public class SolutionWalker
    {
        #region Data Members

        /// <summary>
        /// Data member representing currently loaded solution.
        /// </summary>
        DTE.Solution m_solution = null;

        #endregion

        #region Events and Public Methods

        /// <summary>
        /// If the DTE service is unavailable, the solution stays null and WalkSolution returns
        /// false.
        /// </summary>
        public SolutionWalker()
        {
            DTE.DTE dte = Package.GetGlobalService(typeof(DTE.DTE)) as DTE.DTE;
            if (dte != null)
            {
                m_solution = dte.Solution;
            }
        }

        public SolutionWalker(DTE.Solution sln)
        {
            m_solution = sln;
        }

        /// <summary>
        /// Event for calling back to the client with path and info about OnSolutionFile
        /// files.
        /// </summary>
        public event SolutionWalkerFileEventHandler OnSolutionFile;

        /// <summary>
        /// Walks all projects in the solution, reporting all physical files contained in
        /// each project.
        /// </summary>
        /// <returns>true if the walk was successful, false if not</returns>
        public bool WalkSolution()
        {
            // Returns true even when individual projects fail, because those errors are only
            // traced.
            if (m_solution != null)
            {
                ReportSolutionEntities(m_solution);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks all items in the specified project, reporting all physical files contained in
        /// the project.
        /// </summary>
        /// <returns>true if the walk was successful, false if not</returns>
        public bool WalkOneProject(DTE.Project projToScan)
        {
            if (projToScan != null)
            {
                ReportProjectEntities(projToScan, 0);
                return true;
            }
            return false;
        }

        #endregion

        #region "Private" Methods

        private void ReportSolutionEntities(DTE.Solution solution)
        {
            try
            {
                /// foreach project in the sessions solution,
                /// pass the project to the engine.
                foreach (DTE.Project project in solution.Projects)
                {
                    // Errors inside one project are caught there, so the remaining projects are
                    // still walked.
                    ReportSolutionEntities(project, 0);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReportSolutionEntities(DTE.Project project, int indentLevel)
        {
            try
            {
                // A solution folder is not a project. Its items wrap nested projects or further
                // folders, which are walked recursively.
                if (project.Object != null && project.Object is DTE80.SolutionFolder)
                {
                    foreach (DTE.ProjectItem item in project.ProjectItems)
                    {
                        if (item.Object != null && item.Object is DTE.Project)
                        {
                            ReportSolutionEntities((DTE.Project)item.Object, indentLevel + 2);
                        }
                    }
                }
                else
                {
                    ReportProjectEntities(project, indentLevel);
                }
            }
            catch (Exception e)
            {
                if (project != null)
                {
                    Trace.WriteLine("SolutionWalkererror - Error getting item count for project '"
                                    + project.Name + "' : " + e.Message);
                }
                else
                {
                    Trace.WriteLine("SolutionWalker error - Error getting item count for project : " + e.Message);
                }
            }
        }

        private void ReportProjectEntities(DTE.Project project, int indentLevel)
        {
            try
            {
                ReportProjectEntities(project, null, indentLevel);
            }
            catch (Exception e)
            {
                if (project != null)
                {
                    Trace.WriteLine("SolutionWalker error - Error getting item count for project '"
                                    + project.Name + "' : " + e.Message);
                }
                else
                {
                    Trace.WriteLine("SolutionWalker error - Error getting item count for project : " + e.Message);
                }
            }
        }

        private void ReportProjectEntities(DTE.Project project, DTE.ProjectItem rootItem, int indentLevel)
        {
            DTE.ProjectItems ProjItemsHandle = null;
            DTE.ProjectItem ProjItemHandle = null;

            try
            {
                if (rootItem == null)
                {
                    ProjItemsHandle = project.ProjectItems;
                }
                else
                {
                    ProjItemsHandle = rootItem.ProjectItems;
                }

                // DTE collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= ProjItemsHandle.Count; i++)	// for each projitem in this rootItem...
                {
                    ProjItemHandle = ProjItemsHandle.Item(i); 
                    // Kind is a GUID string. Only physical files are reported; folders and other
                    // kinds are only descended into.
                    Guid guidItemKind = new Guid(ProjItemHandle.Kind);
                    
                    if(guidItemKind == Microsoft.VisualStudio.VSConstants.GUID_ItemType_PhysicalFile)
                    {
                        string strFilename = ProjItemHandle.Properties.Item("FullPath").Value.ToString();

                        // The event must have a subscriber before walking. Any exception here
                        // stops the remaining items at this level, is traced, and the parent level
                        // continues.
                        OnSolutionFile(strFilename);
                    }

                    // Files can have child items too, so children are walked for every kind, not
                    // only folders.
                    if (ProjItemHandle.ProjectItems != null && ProjItemHandle.ProjectItems.Count > 0)
                    {
                        ReportProjectEntities(project, ProjItemHandle, indentLevel + 2);
                    }
                }

            }

            catch (Exception e)
            {
                if (project != null)
                {
                    Trace.WriteLine("SolutionWalker error - Error getting item count for project '"
                                        + project.Name + "' : " + e.Message);
                }
                else
                {
                    Trace.WriteLine("SolutionWalker error - Error getting item count for project : " + e.Message);
                }
            }
        }

        private void ReportCodeEntities(DTE.CodeElements codeElements, int indentLevel)
        {
            DTE.CodeElement ce = null;

            try
            {
                //for each code element
                for (int i = 1; i <= codeElements.Count; i++)
                {
                    ce = codeElements.Item(i);
                    if (ce.Children != null && ce.Children.Count > 0)
                    {
                        ReportCodeEntities(ce.Children, indentLevel + 2);
                    }
                }
            }

            catch (Exception e)
            {
                if (ce != null)
                {
                    Trace.WriteLine("SolutionWalker error - Error getting info for code element '"
                                    + ce.Name + "' : " + e.Message);
                }
                else
                {
                    Trace.WriteLine("SolutionWalker error - Error getting info for code element : " + e.Message);
                }
            }
        }

        #endregion
    }
}
