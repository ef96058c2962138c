// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the solution.
// Reads a .sln (projects, solution folders, nesting) and each project file's items; gives them as
// DTE.Solution / Project / ProjectItem, shows them in Solution Explorer and reports the selected
// node through SVsShellMonitorSelection as the project's hierarchy (IVsHierarchy, IVsProject) and item id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        static readonly Guid SolutionFolderKind = new Guid("2150E333-8FDC-42A3-9474-1A3956D46DE8");
        readonly TreeView m_solutionTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        /// <summary>The open solution, or null.</summary>
        public SolutionImpl Solution { get; private set; }

        public TreeView SolutionTree { get { return m_solutionTree; } }

        void InitSolutionExplorer()
        {
            m_inner.Panel1.Controls.Add(m_solutionTree);
            m_inner.Panel1.Controls.Add(new Label { Text = "Solution Explorer", Dock = DockStyle.Top, Height = 18 });
            m_solutionTree.NodeMouseDoubleClick += (s, e) =>
            {
                var item = e.Node.Tag as ProjectItemImpl;
                if (item != null && item.FullPath != null)
                    OpenDocument(item.FullPath);
            };
            AddService(typeof(SVsShellMonitorSelection), ComProxy.Wrap<IVsMonitorSelection>(new MonitorSelectionImpl(this)));
            Commands.AddOwn("Button", CommandTable.GuidVSStd97, (int)VSConstants.VSStd97CmdID.CloseSolution, "Close Solution", "File.CloseSolution", CommandTable.GuidSHLMainMenu, CommandTable.ShellIds["IDM_VS_MENU_FILE"], CloseSolution);
        }

        /// <summary>Closes the open solution and empties Solution Explorer.</summary>
        public void CloseSolution()
        {
            Solution = null;
            Ui(() => m_solutionTree.Nodes.Clear());
        }

        /// <summary>Opens a solution, or a lone project file as a solution of one project.</summary>
        public void OpenSolution(string path)
        {
            path = Path.GetFullPath(path);
            Solution = new SolutionImpl(path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".sln")
            {
                var byGuid = new Dictionary<string, ProjectImpl>();
                var nested = new List<KeyValuePair<string, string>>();
                var projectLine = new Regex("^Project\\(\"(?<type>[^\"]+)\"\\)\\s*=\\s*\"(?<name>[^\"]*)\",\\s*\"(?<path>[^\"]*)\",\\s*\"(?<guid>[^\"]*)\"");
                var nestLine = new Regex("^\\s*(?<child>\\{[^}]+\\})\\s*=\\s*(?<parent>\\{[^}]+\\})\\s*$");
                bool inNesting = false;
                foreach (string line in File.ReadAllLines(path))
                {
                    Match m = projectLine.Match(line);
                    if (m.Success)
                    {
                        bool folder = new Guid(m.Groups["type"].Value) == SolutionFolderKind;
                        string file = folder ? null : Path.Combine(Path.GetDirectoryName(path), m.Groups["path"].Value.Replace('\\', Path.DirectorySeparatorChar));
                        byGuid[m.Groups["guid"].Value.ToUpperInvariant()] = new ProjectImpl(this, m.Groups["name"].Value, file, folder);
                    }
                    else if (line.Contains("GlobalSection(NestedProjects)"))
                        inNesting = true;
                    else if (line.Contains("EndGlobalSection"))
                        inNesting = false;
                    else if (inNesting && (m = nestLine.Match(line)).Success)
                        nested.Add(new KeyValuePair<string, string>(m.Groups["child"].Value.ToUpperInvariant(), m.Groups["parent"].Value.ToUpperInvariant()));
                }
                foreach (var pair in nested)
                    if (byGuid.ContainsKey(pair.Key) && byGuid.ContainsKey(pair.Value))
                        byGuid[pair.Value].Items.Add(new ProjectItemImpl(byGuid[pair.Key]));
                Solution.Projects.AddRange(byGuid.Values.Where(p => !nested.Any(n => byGuid[n.Key] == p)));
            }
            else
                Solution.Projects.Add(new ProjectImpl(this, Path.GetFileNameWithoutExtension(path), path, false));
            Ui(FillSolutionTree);
        }

        void FillSolutionTree()
        {
            m_solutionTree.Nodes.Clear();
            TreeNode root = m_solutionTree.Nodes.Add("Solution '" + Solution.Name + "'");
            foreach (ProjectImpl project in Solution.Projects)
                AddNode(root.Nodes, project);
            m_solutionTree.ExpandAll();
        }

        void AddNode(TreeNodeCollection nodes, ProjectImpl project)
        {
            TreeNode node = nodes.Add(project.Name);
            node.Tag = project;
            AddNodes(node.Nodes, project.Items);
        }

        void AddNodes(TreeNodeCollection nodes, List<ProjectItemImpl> items)
        {
            foreach (ProjectItemImpl item in items)
            {
                if (item.Nested != null)
                {
                    AddNode(nodes, item.Nested);
                    continue;
                }
                TreeNode node = nodes.Add(item.Name);
                node.Tag = item;
                AddNodes(node.Nodes, item.Items);
            }
        }

        /// <summary>The selected node: the hierarchy of its project and its item id.</summary>
        class MonitorSelectionImpl
        {
            readonly IdeForm m_ide;

            public MonitorSelectionImpl(IdeForm ide)
            {
                m_ide = ide;
            }

            public int GetCurrentSelection(out IntPtr ppHier, out uint pitemid, out IVsMultiItemSelect ppMIS, out IntPtr ppSC)
            {
                ppHier = IntPtr.Zero;
                pitemid = VSConstants.VSITEMID_NIL;
                ppMIS = null;
                ppSC = IntPtr.Zero;
                TreeNode node = m_ide.Ui(() => m_ide.m_solutionTree.SelectedNode);
                object tag = node == null ? null : node.Tag;
                ProjectImpl project = tag as ProjectImpl ?? (tag is ProjectItemImpl ? ((ProjectItemImpl)tag).Project : null);
                if (project == null || project.IsFolder)
                    return VSConstants.S_OK;
                ppHier = Marshal.GetIUnknownForObject(project.Hierarchy);
                pitemid = tag is ProjectImpl ? VSConstants.VSITEMID_ROOT : (uint)project.AllItems().IndexOf((ProjectItemImpl)tag) + 1;
                return VSConstants.S_OK;
            }
        }
    }

    public partial class DteImpl
    {
        /// <summary>The open solution; with none open, an empty one.</summary>
        public Solution Solution { get { return (m_ide.Solution ?? new SolutionImpl("")).Object; } }
    }

    public class SolutionImpl : IEnumerable
    {
        public SolutionImpl(string fullName)
        {
            FullName = fullName;
            Projects = new List<ProjectImpl>();
        }

        public string FullName { get; private set; }
        public string FileName { get { return FullName; } }
        public string Name { get { return Path.GetFileNameWithoutExtension(FullName); } }
        public bool IsOpen { get { return true; } }
        public List<ProjectImpl> Projects { get; private set; }
        public int Count { get { return Projects.Count; } }

        public Solution Object
        {
            get { return ComProxy.Wrap<Solution>(new SolutionAutomation(this), typeof(EnvDTE80.Solution2)); }
        }

        public IEnumerator GetEnumerator()
        {
            return Projects.Select(p => p.AsProject).ToList().GetEnumerator();
        }

        class SolutionAutomation
        {
            readonly SolutionImpl m_solution;

            public SolutionAutomation(SolutionImpl solution)
            {
                m_solution = solution;
            }

            public string FullName { get { return m_solution.FullName; } }
            public string FileName { get { return m_solution.FullName; } }
            /// <summary>
            /// IsOpen is always true in this stub, even for the empty solution that
            /// DteImpl.Solution gives when none is open, whereas Visual Studio's Solution.IsOpen is
            /// false then.
            /// </summary>
            public bool IsOpen { get { return true; } }
            public int Count { get { return m_solution.Count; } }
            public Projects Projects { get { return ComProxy.Wrap<Projects>(m_solution); } }
            /// <summary>
            /// Only Name and Path are offered here, whereas Visual Studio's solution Properties
            /// holds many more entries.
            /// </summary>
            public Properties Properties { get { return PropertiesImpl.Of(new Dictionary<string, object> { { "Name", m_solution.Name }, { "Path", m_solution.FullName } }); } }
            /// <summary>
            /// Only a 1-based number works here. Convert.ToInt32 throws FormatException for a
            /// project name, whereas Visual Studio's Solution.Item also accepts a project's unique
            /// name.
            /// </summary>
            public Project Item(object index) { return m_solution.Projects[Convert.ToInt32(index) - 1].AsProject; }
            public IEnumerator GetEnumerator() { return m_solution.GetEnumerator(); }
        }
    }

    /// <summary>A project read from its project file, or a solution folder.</summary>
    public partial class ProjectImpl
    {
        readonly IdeForm m_ide;

        public ProjectImpl(IdeForm ide, string name, string fullName, bool isFolder)
        {
            m_ide = ide;
            Name = name;
            FullName = fullName ?? "";
            IsFolder = isFolder;
            Items = new List<ProjectItemImpl>();
            if (!isFolder && File.Exists(FullName))
                ReadItems();
            Hierarchy = ComProxy.Wrap<IVsHierarchy>(new HierarchyImpl(this), typeof(IVsProject));
        }

        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string FileName { get { return FullName; } }
        public bool IsFolder { get; private set; }
        public List<ProjectItemImpl> Items { get; private set; }
        public IVsHierarchy Hierarchy { get; private set; }

        public string Kind { get { return IsFolder ? "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}" : "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"; } }

        /// <summary>A solution folder's object is an EnvDTE80.SolutionFolder.</summary>
        public object Object { get { return IsFolder ? ComProxy.Wrap<EnvDTE80.SolutionFolder>(this) : null; } }

        public ProjectItems ProjectItems { get { return ComProxy.Wrap<ProjectItems>(new ProjectItemsImpl(Items)); } }

        public Project Parent { get { return null; } }

        /// <summary>This project as EnvDTE.Project.</summary>
        public Project AsProject { get { return ComProxy.Wrap<Project>(this); } }

        public List<ProjectItemImpl> AllItems()
        {
            var all = new List<ProjectItemImpl>();
            Action<List<ProjectItemImpl>> walk = null;
            walk = items => { foreach (var i in items) { all.Add(i); walk(i.Items); } };
            walk(Items);
            return all;
        }

        void ReadItems()
        {
            string folder = Path.GetDirectoryName(FullName);
            foreach (XElement e in XDocument.Load(FullName).Descendants().Where(e => e.Parent != null && e.Parent.Name.LocalName == "ItemGroup"))
            {
                string include = (string)e.Attribute("Include");
                // References and Folder items are left out of Items in this stub, whereas Visual
                // Studio shows a Folder item as a folder in Solution Explorer even when it is
                // empty.
                if (include == null || e.Name.LocalName.EndsWith("Reference") || e.Name.LocalName == "Folder")
                    continue;
                string[] parts = include.Split('\\', '/');
                List<ProjectItemImpl> level = Items;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    ProjectItemImpl dir = level.FirstOrDefault(p => p.Name == parts[i] && p.FullPath == null);
                    if (dir == null)
                        level.Add(dir = new ProjectItemImpl(this, parts[i], null));
                    level = dir.Items;
                }
                level.Add(new ProjectItemImpl(this, parts[parts.Length - 1], Path.Combine(folder, Path.Combine(parts))));
            }
        }

        /// <summary>The project as Solution Explorer's hierarchy: item ids are 1-based places in AllItems.</summary>
        class HierarchyImpl
        {
            readonly ProjectImpl m_project;

            public HierarchyImpl(ProjectImpl project)
            {
                m_project = project;
            }

            public int GetMkDocument(uint itemid, out string pbstrMkDocument)
            {
                pbstrMkDocument = itemid == VSConstants.VSITEMID_ROOT ? m_project.FullName : m_project.AllItems()[(int)itemid - 1].FullPath;
                return VSConstants.S_OK;
            }

            public int GetProperty(uint itemid, int propid, out object pvar)
            {
                pvar = null;
                if (itemid == VSConstants.VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_ExtObject)
                    pvar = m_project.AsProject;
                else if (propid == (int)__VSHPROPID.VSHPROPID_Name)
                    pvar = itemid == VSConstants.VSITEMID_ROOT ? m_project.Name : m_project.AllItems()[(int)itemid - 1].Name;
                else
                    return VSConstants.E_NOTIMPL;
                return VSConstants.S_OK;
            }
        }
    }

    /// <summary>A file or folder of a project, or a project nested in a solution folder.</summary>
    public partial class ProjectItemImpl
    {
        public ProjectItemImpl(ProjectImpl project, string name, string fullPath)
        {
            Project = project;
            Name = name;
            FullPath = fullPath;
            Items = new List<ProjectItemImpl>();
        }

        public ProjectItemImpl(ProjectImpl nested) : this(null, nested.Name, null)
        {
            Nested = nested;
        }

        public ProjectImpl Project { get; private set; }
        public ProjectImpl Nested { get; private set; }
        public string Name { get; private set; }
        public string FullPath { get; private set; }
        public List<ProjectItemImpl> Items { get; private set; }

        public string Kind
        {
            get
            {
                if (Nested != null)
                    return "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}";
                return (FullPath != null ? VSConstants.GUID_ItemType_PhysicalFile : VSConstants.GUID_ItemType_PhysicalFolder).ToString("B").ToUpperInvariant();
            }
        }

        /// <summary>For an item of a solution folder, the nested project.</summary>
        public object Object { get { return Nested == null ? null : Nested.AsProject; } }

        public ProjectItems ProjectItems { get { return ComProxy.Wrap<ProjectItems>(new ProjectItemsImpl(Items)); } }

        public Properties Properties { get { return PropertiesImpl.Of(new Dictionary<string, object> { { "FullPath", FullPath ?? "" }, { "FileName", Name } }); } }

        public Project ContainingProject { get { return Project == null ? null : Project.AsProject; } }

        /// <summary>
        /// The index is ignored in this stub and FullPath comes back as it is, so a folder or a
        /// nested-project item gives null.
        /// </summary>
        public string get_FileNames(short index) { return FullPath; }

        /// <summary>
        /// FileCount is fixed at 1 in this stub, for folders and nested projects as well as files.
        /// </summary>
        public short FileCount { get { return 1; } }

        public ProjectItem AsProjectItem { get { return ComProxy.Wrap<ProjectItem>(this); } }
    }

    /// <summary>The items of a project or folder; Item is 1-based.</summary>
    public class ProjectItemsImpl : IEnumerable
    {
        readonly List<ProjectItemImpl> m_items;

        public ProjectItemsImpl(List<ProjectItemImpl> items)
        {
            m_items = items;
        }

        public int Count { get { return m_items.Count; } }

        public ProjectItem Item(object index)
        {
            // A name that no item has makes First throw InvalidOperationException in this stub,
            // whereas Visual Studio's ProjectItems.Item throws ArgumentException.
            if (index is string)
                return m_items.First(i => i.Name == (string)index).AsProjectItem;
            return m_items[Convert.ToInt32(index) - 1].AsProjectItem;
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.Select(i => i.AsProjectItem).ToList().GetEnumerator();
        }
    }

    /// <summary>Properties by name, each with its Value.</summary>
    public class PropertiesImpl
    {
        readonly Dictionary<string, object> m_values;

        PropertiesImpl(Dictionary<string, object> values)
        {
            m_values = values;
        }

        public static Properties Of(Dictionary<string, object> values)
        {
            return ComProxy.Wrap<Properties>(new PropertiesImpl(values));
        }

        public int Count { get { return m_values.Count; } }

        public Property Item(object index)
        {
            object value;
            // Only a name is looked up here. A numeric index becomes "" and gives
            // ArgumentException, whereas Visual Studio's Properties.Item also takes a 1-based
            // index.
            if (!m_values.TryGetValue(index as string ?? "", out value))
                throw new ArgumentException("No property " + index);
            return ComProxy.Wrap<Property>(new PropertyImpl { Name = (string)index, Value = value });
        }

        public class PropertyImpl
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }
    }
}
