/*
 * Plugs into the code editor so that every editor view the shared EditorManager reports gets a
 * paint handler and a mouse-selection handler, with the paint handler's renderers (background
 * image, ruler, indentation guide) built from the OptionsPage settings. Initialize wires two
 * events: editor creation, which sets up a new view, and option changes, which rebuild the
 * renderers and mouse state of every tracked view. Both paths use PopulateEditorRenderer, which
 * needs a "PaintHandler" already registered on the editor. The creation handler makes sure of that
 * before calling it. Initialize also registers a menu command that opens the options page, and
 * static helpers load localized strings through the shell's resource manager.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;
using System.ComponentModel.Design;
using System.IO;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;

using CalteBex.SubclassedEditor;

namespace CalteBex.Gadgets.EditorGadgets
{
    /// <summary>
    /// The GUIDs of the package, its command set and its options page.
    /// </summary>
    internal static class PackageGuids
    {
        public const string guidEditorGadgetsCmdSetString = "3D7A5C25-66C4-438D-9026-5601E4307555";
        public const string guidEditorGadgetsPackageString = "44398A2C-6715-40B1-B3EC-4757F645710A";
        public const string guidEditorGadgetsOptions = "E358FF40-C131-4e2f-83E4-BBC309630D3A";


        /// <summary>
        /// The Guid values are parsed from the string constants above, so attributes can use the
        /// const strings and code can use the parsed Guid.
        /// </summary>
        public static readonly Guid guidEditorGadgetsCmdSet = new Guid(guidEditorGadgetsCmdSetString);
        public static readonly Guid guidEditorGadgetsPackage = new Guid(guidEditorGadgetsPackageString);
    };

    internal class StringsId
    {
        /// <summary>
        /// GetResourceString(int) turns these IDs into resource names, so 120 is looked up as
        /// "#120".
        /// </summary>
        public const int ToolWindowTitle = 120;
        public const int CantCreateTool = 121;

        /// <summary>
        /// The private constructor stops instances from being created; the class only holds
        /// constants.
        /// </summary>
        private StringsId()
        {
        }
    }

    /// <summary>
    /// This interface defines the IDs of the commands the package implements (besides the ones defined in the VSCT file).
    /// </summary>
    internal class PkgCmdIDList
    {
        /// <summary>
        /// Initialize pairs this ID with guidEditorGadgetsCmdSet to build the CommandID bound to
        /// OnEditorGadgetsOptions.
        /// </summary>
        public const uint cmdEditorGadgetsOptions = 1;

        public PkgCmdIDList()
        {
        }
    };

    /// <summary>
    /// The auto-load contexts load the package once a solution exists or a code window opens, so
    /// editors get hooked without the user running a command; ProvideOptionPage registers
    /// OptionsPage, which the menu command later shows.
    /// </summary>
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    [ProvideAutoLoad(UIContextGuids80.CodeWindow)]
    [ProvideOptionPage(typeof (OptionsPage), "CalteBex", "Editor Gadgets", 106, 107, true)]
    [ProvideMenuResource(1000, 1)]
    [Guid(PackageGuids.guidEditorGadgetsPackageString)]
    [ProvideLoadKey("Standard", "1.0", "RocketPack EditorGadgets", "CalteBex", 101)]

    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0Exp")]
    public class EditorGadgetsPackage : Package
    {
        /// <summary>
        /// Assigned from the singleton in Initialize; OptionsChanged walks its Editors collection.
        /// </summary>
        private EditorManager m_editorManager;
        /// <summary>
        /// Set once the missing-image warning has been logged and cleared when the file is found
        /// again, so the same missing file is reported once instead of on every rebuild.
        /// </summary>
        private bool m_loggedMissingGraphic;


        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public EditorGadgetsPackage()
        {
            // figure out what directory we're being run from.
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Logging is initialized with the assembly's own directory before the first Write
            // below; no shell services are used here because the package isn't sited yet.
            path = Path.GetDirectoryName(path);
            CalteBex.Logging.SELogging.Initialize(path);

            CalteBex.Logging.SELogging.Write("Entering constructor for Editor Gadgets", Logging.SELoggingPriority.Information);            
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation
        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {            
            CalteBex.Logging.SELogging.Write("Entering Initialize for Editor Gadgets", CalteBex.Logging.SELoggingPriority.Information);
            base.Initialize();

            // Open editors are reconfigured whenever the options change; the handler reads
            // m_editorManager, which is assigned just after.
            OptionsPage.Instance.OptionsChanged += new CalteBex.Gadgets.EditorGadgets.OptionsPage.OptionsChangedHandler(OptionsChanged);

            m_editorManager = EditorManager.Instance;
            // Each editor view created from here on passes through EditorManager_OnEditorCreated
            // to get its handlers.
            m_editorManager.OnEditorCreated += new EditorManager.EditorCreatedDelegate(EditorManager_OnEditorCreated);

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(System.ComponentModel.Design.IMenuCommandService)) as OleMenuCommandService;
            // If the menu service isn't available, the command is simply not registered; editor
            // hooking above still works.
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(PackageGuids.guidEditorGadgetsCmdSet, (int)PkgCmdIDList.cmdEditorGadgetsOptions);
                MenuCommand menuItem = new MenuCommand(new EventHandler(OnEditorGadgetsOptions), menuCommandID);
                mcs.AddCommand(menuItem);
            }
        }

        private void OnEditorGadgetsOptions(object oSender, EventArgs e)
        {   
            ShowOptionPage(typeof(OptionsPage));
        }

        private void EditorManager_OnEditorCreated(object sender, EditorManagerEventArgs e)
        {
            // Failures are logged, not rethrown, so a problem setting up one editor doesn't escape
            // into the code that raises the event.
            try
            {
                EditorViewWindow editor = e.EditorView;

                CalteBex.SubclassedEditor.MessageHandlers.PaintHandler painter = (CalteBex.SubclassedEditor.MessageHandlers.PaintHandler)editor.GetMessageHandler("PaintHandler");
                // An existing PaintHandler registered under this name is reused; otherwise one is
                // added, because PopulateEditorRenderer casts it without a null check.
                if (painter == null)
                {
                    painter = new CalteBex.SubclassedEditor.MessageHandlers.PaintHandler();
                    editor.AddMessageHandler("PaintHandler", painter);
                }

                PopulateEditorRenderer(editor);

                CalteBex.SubclassedEditor.MessageHandlers.MouseSelectionHandler mouse = new CalteBex.SubclassedEditor.MessageHandlers.MouseSelectionHandler();
                // The starting state comes from the options; OptionsChanged later finds this
                // handler by the "MouseSelectionHandler" name to update it.
                mouse.IsEnabled = OptionsPage.Instance.AutoCopySelection;
                editor.AddMessageHandler("MouseSelectionHandler", mouse);
            }
            catch (Exception ex)
            {
                CalteBex.Logging.SELogging.HandleException(Logging.SEExceptionPolicy.UnexpectedException, ex);
            }
        }

        private void OptionsChanged()
        {
            foreach (int key in m_editorManager.Editors.Keys)
            {
                EditorViewWindow editor = m_editorManager.Editors[key];
                PopulateEditorRenderer(editor);


                CalteBex.SubclassedEditor.MessageHandlers.MouseSelectionHandler mouse =
                    (CalteBex.SubclassedEditor.MessageHandlers.MouseSelectionHandler)editor.GetMessageHandler("MouseSelectionHandler");
                // An editor may lack this handler, for example if creation failed before it was
                // added, so it is only updated when present.
                if (mouse != null)
                {
                    mouse.IsEnabled = OptionsPage.Instance.AutoCopySelection;
                }
            }

        }

        private void PopulateEditorRenderer(EditorViewWindow editor)
        {
            OptionsPage options = OptionsPage.Instance;

            CalteBex.SubclassedEditor.MessageHandlers.PaintHandler painter = (CalteBex.SubclassedEditor.MessageHandlers.PaintHandler)editor.GetMessageHandler("PaintHandler");
            painter.EditorTextOnTop = options.EditorOnTop;

            // Clearing first makes repeated calls rebuild the renderer set instead of adding
            // duplicates on every options change.
            painter.ClearRenderers(true);
        
            if (options.DisplayImage)
            {
                CalteBex.SubclassedEditor.Renderers.BitmapRenderer backgroundImage = null;

                // Render background image below the text
                string filename = options.ImageFilename;
                // When the file is missing, no background renderer is added, but the ruler and
                // indentation guide below are still set up.
                if (File.Exists(filename))
                {
                    m_loggedMissingGraphic = false;
                    // Alignment is only applied on the non-tiled path, and GIF animation is not
                    // considered when tiling.
                    if (options.TileImage == true)
                    {
                        // Render background image below the text
                        backgroundImage = new CalteBex.SubclassedEditor.Renderers.TiledBitmapRenderer(filename);
                    }
                    else
                    {
                        bool bIsGif = false;
                        string extension = Path.GetExtension(filename);
                        // The comparison ignores case, so ".GIF" also counts as a GIF.
                        if (string.Compare(extension, ".gif", true) == 0)
                        {
                            bIsGif = true;
                        }

                        // The animated renderer needs both a GIF file and the option; a GIF with
                        // animation disabled is drawn as a still bitmap.
                        if (bIsGif && options.EnableAnimatedGifs)
                        {
                            backgroundImage = new CalteBex.SubclassedEditor.Renderers.AnimatedGifRenderer(filename);
                        }
                        else
                        {
                            backgroundImage = new CalteBex.SubclassedEditor.Renderers.BitmapRenderer(filename);
                        }
                        backgroundImage.Alignment = options.ImagePosition;
                    }

                    painter.AddRenderer("bitmap", backgroundImage);
                    backgroundImage.Locked = options.LockImageLocation;

                    // The transparency value is a percentage that maps inversely to Alpha: a value
                    // of 30 gives (100 - 30) / 100.0f = 0.7.
                    if (options.ImageTransparency == true)
                        backgroundImage.Alpha = (100 - options.ImageTransparencyValue) / 100.0f;
                    else
                        backgroundImage.Alpha = 1.0f;
                }
                else
                {
                    // The warning is written only on the first miss; the flag is cleared at the
                    // next successful lookup.
                    if (!m_loggedMissingGraphic)
                    {
                        string msg = "Unable to find graphic file '" + filename + "'";
                        Logging.SELogging.Write(msg, Logging.SELoggingPriority.Warning);
                        m_loggedMissingGraphic = true;
                    }
                }
            }

            if (options.ShowRuler == true)
            {
                CalteBex.SubclassedEditor.Renderers.RulerLinePanel ruler = new CalteBex.SubclassedEditor.Renderers.RulerLinePanel();
                painter.AddRenderer("ruler",ruler);
                // The ruler always uses a fixed alpha of 0.15; only its colors and tick marks come
                // from the options.
                ruler.Alpha = 0.15f;
                ruler.BorderColor = options.RulerBorderColor;
                ruler.FillColor = options.RulerFillColor;
                ruler.ShowTickMarks = options.ShowRulerTicks;
            }

            if (options.ShowIndentationGuide == true)
            {
                CalteBex.SubclassedEditor.Renderers.IndentationGuide guide = new CalteBex.SubclassedEditor.Renderers.IndentationGuide();
                painter.AddRenderer("indentationguide",guide);

                guide.LineColor = options.IndentationGuideLineColor;
                guide.AnimateIndentationGuide = options.AnimateIndentationGuide;
            
                // Worked example of the scaling below: a setting of 3 gives 0.1 * 3 + 0.05 = 0.35,
                // and 9 gives 0.95.
                int speed = (int)options.IndentationGuideSpeed;

                //The animation speed scales the 0-9 speed setting into the range .05 to .95
                guide.AnimationSpeed = 0.1f * speed+0.05f;
            }
        }

        #region "Resource Helpers"

        public static string GetResourceString(string resourceName)
        {
            string resourceValue;
            // The service is fetched globally, so this static helper works without a package
            // instance.
            IVsResourceManager resourceManager = (IVsResourceManager)Package.GetGlobalService(typeof(SVsResourceManager));
            // The package GUID comes from the [Guid] attribute and selects this package's string
            // resources.
            Guid packageGuid = typeof(EditorGadgetsPackage).GUID;
            int hr = resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue);
            // A failing HRESULT becomes an exception, so callers get a throw, not an unset string.
            ErrorHandler.ThrowOnFailure(hr);
            return resourceValue;
        }

        public static string GetResourceString(int resourceID)
        {
            // Numeric IDs are looked up by name in the "#<id>" form, for example "#121".
            string name = string.Format("#{0}", resourceID);

            return GetResourceString(name);
        }

        #endregion
        #endregion
    }
}
