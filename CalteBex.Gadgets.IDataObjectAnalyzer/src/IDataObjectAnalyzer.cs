namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
  using System;
  using System.ComponentModel.Design;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using EnvDTE;
  using Microsoft.VisualStudio;
  using Microsoft.VisualStudio.Shell;
  using Microsoft.VisualStudio.Shell.Interop;


  /// <summary>
  /// This is the class that implements the package exposed by this assembly.
  ///
  /// The minimum requirement for a class to be considered a valid package for Visual Studio
  /// is to implement the IVsPackage interface and register itself with the shell.
  /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
  /// to do it: it derives from the Package class that provides the implementation of the
  /// IVsPackage interface and uses the registration attributes defined in the framework to
  /// register itself and its components with the shell.
  /// </summary>
  // In order be loaded inside Visual Studio in a machine that has not the VS SDK 
  // installed, package needs to have a valid load key (it can be requested at 
  // http://msdn.microsoft.com/vstudio/extend/). This attributes tells the shell that this 
  // package has a load key embedded in its resources.
  [ProvideLoadKey("Standard", "1.0","RocketPack IDataObject Analyzer","CalteBex", 101 )]
  // This attribute is needed to let the shell know that this package exposes some menus.
  [ProvideMenuResource(1000, 1)]
  // This attribute registers a tool window exposed by this package.
  [ProvideToolWindow(typeof(MyToolWindow))]
  [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0Exp")]
  [Guid(GuidList.guidIDataObjectAnalyzerPkgString)]
  public sealed class IDataObjectAnalyzer : Package
  {
      // Bitmap resource ID
      const int bitmapResourceID = 300;
      /// <summary>
      /// Only commands registered with an update handler are stored here, keyed by command ID;
      /// RefreshCommandStatus indexes it directly, so every key it reads must have been added in
      /// Initialize.
      /// </summary>
      Dictionary<uint, OleMenuCommand> m_menuItems;
    /// <summary>
    /// Default constructor of the package.
    /// Inside this method you can place any initialization code that does not require 
    /// any Visual Studio service because at this point the package object is created but 
    /// not sited yet inside Visual Studio environment. The place to do all the other 
    /// initialization is the Initialize method.
    /// </summary>
    public IDataObjectAnalyzer()
    {
		// Initialize logging
		string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
		assemblyPath = System.IO.Path.GetDirectoryName(assemblyPath);
		// Logging needs the folder of this assembly and uses no Visual Studio service, so it is
		// set up here before the package is sited.
		CalteBex.Logging.SELogging.Initialize(assemblyPath);

		// Log the entering
		CalteBex.Logging.SELogging.Write("Entering constructor for Data Object Analyzer",
			CalteBex.Logging.SELoggingPriority.Information);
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
		// Log the entering
		CalteBex.Logging.SELogging.Write("Entering Initialize for Data Object Analyzer",
			CalteBex.Logging.SELoggingPriority.Information);

		Debug.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
		// The base call must come before GetService is used for the command service.
		base.Initialize();

      // Initialize my menu handler collection
      m_menuItems = new Dictionary<uint, OleMenuCommand>();

      // Add our command handlers for menu (commands must exist in the .vsct file)
      // IMPORTANT: make sure all menu items are
      // 1. handled here and in package or control and
      // 2. checked in RefreshCommandStatus() and
      // 3. handled elsewhere, eg ToggleClipSpy...

      // Show window
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerCmdSet, (int)PkgCmdIDList.cmdidShowWindow,
          new EventHandler(this.ShowToolWindow), null);
      // Save selected item to a file...
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidSaveData,
          new EventHandler(this.SaveDataCallback), new EventHandler(this.RefreshCommandStatus));
      // Toggle Clip Spy mode
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidToggleClipSpy,
          new EventHandler(this.ToggleClipSpyCallback), new EventHandler(this.RefreshCommandStatus));

      // Generate Clipboard Handler...
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidGenerateHandler,
          new EventHandler(this.GenerateHandlerCallback), new EventHandler(this.RefreshCommandStatus));
      // Open selected format in Debug Data Viewer...
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidOpenDataFile,
          new EventHandler(this.OpenDataFileCallback), new EventHandler(this.RefreshCommandStatus));

      // Context menu commands
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidContextSaveData,
          new EventHandler(this.SaveDataCallback), new EventHandler(this.RefreshCommandStatus));
      // The context-menu commands share callbacks with the main menu ones but need their own IDs,
      // so each gets its own status entry and refresh.
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidContextGenerateHandler,
          new EventHandler(this.GenerateHandlerCallback), new EventHandler(this.RefreshCommandStatus));
      this.AddMenuCommandHandler(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.cmdidContextOpenDataFile,
          new EventHandler(this.OpenDataFileCallback), new EventHandler(this.RefreshCommandStatus));
    }

    #endregion
    /////////////////////////////////////////////////////////////////////////////
    // Command Handling Methods

    #region Command Handling Methods
    private void AddMenuCommandHandler(Guid cmdSetGUID, int cmdID,
      EventHandler eventHandler, EventHandler updateHandler)
    {
      // Without the service no command is registered at all and no exception is raised, so the
      // menu items silently do nothing.
      OleMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
      if (null != mcs)
      {
        // Create the command for the menu item.
        CommandID menuCommandID = new CommandID(cmdSetGUID, cmdID);
        // Commands with no update handler, such as Show window, are never stored in m_menuItems
        // and so are never disabled by RefreshCommandStatus.
        if (updateHandler == null)
        {
          MenuCommand menuItem = new MenuCommand(eventHandler, menuCommandID);
          mcs.AddCommand(menuItem);
        }
        else
        {
          // Our saved items need to be updated as we get focus in various windows
          OleMenuCommand menuItem = new OleMenuCommand(eventHandler, null, updateHandler, menuCommandID);
          mcs.AddCommand(menuItem);

          // Create our menu items
          m_menuItems.Add((uint)cmdID, menuItem);
        }
      }
    }

    public void RefreshCommandStatus(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      OleMenuCommand commandItem = null;
      // We'll need the view
      MyToolWindow toolwindow = this.IDataObjectAnalyzerToolWindow;
      // Before the window exists there is no control to query, so command states are left as they
      // are.
      if (null == toolwindow)
      {
        return;
      }
      MyControl control = toolwindow.IDataObjectAnalyzerControl;

      // Toggle Clip Spy mode
      commandItem = m_menuItems[PkgCmdIDList.cmdidToggleClipSpy];
      // The toggle command's checked state mirrors the control on every status query, so the
      // callback only flips the control and never sets Checked itself.
      commandItem.Checked = control.ListenForClipboardEvents;

      bool dataObjectLoaded = control.DataObjectLoaded;

      // Handle the other menu items
      foreach (uint item in m_menuItems.Keys)
      {
        if (PkgCmdIDList.cmdidToggleClipSpy != item)
        {
          commandItem = m_menuItems[item];
          // Every stored command except the toggle, including the context-menu duplicates, is
          // enabled only once data is loaded, so new data commands follow this rule automatically.
          commandItem.Enabled = dataObjectLoaded;
        }
      }
    }

    /// <summary>
    /// IsActiveWindowCode
    /// </summary>
    /// <returns>true if active window is coding</returns>
    private bool IsActiveWindowCode()
    {
      bool isCode = false;
      try
      {
        // Get code model
#pragma warning disable 168
        DTE dte = (DTE)GetService(typeof(DTE));
        // Any failure along this chain, such as no active document or a document that is not a
        // text file, is treated as "not code" by the catch below.
        TextDocument textDoc = (TextDocument)dte.ActiveDocument.Object("");
        FileCodeModel codeModel = textDoc.Parent.ProjectItem.FileCodeModel;
        string languageSpecificID = MyControl.GetLanguageSpecificID(codeModel);
        // An empty ID from GetLanguageSpecificID means the language was not recognised.
        if( languageSpecificID != "" )
        {
          isCode = true;
        }
#pragma warning restore 168
      }
      catch
      {
        // ignore
      }
      // Returns false when any step throws.
      return isCode;
    }
    #endregion
    /////////////////////////////////////////////////////////////////////////////
    // Menu-handling callback methods and related methods

    #region Menu callback methods
    /////////////////////////////////////////////////////////////////////////////
    // Menu callback methods

    private void ToggleClipSpyCallback(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      MyToolWindow toolwindow = this.IDataObjectAnalyzerToolWindow;
      if (null == toolwindow)
      {
        return;
      }
      MyControl control = toolwindow.IDataObjectAnalyzerControl;
      Debug.Assert( control != null, "Invalid nested reference" );
      // Swap state. Actual Check will be set in RefreshCommandStatus
      control.ListenForClipboardEvents = !control.ListenForClipboardEvents;
    }

    private void GenerateHandlerCallback(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      MyToolWindow tw = this.IDataObjectAnalyzerToolWindow;
      if (null == tw)
      {
        return;
      }
      tw.IDataObjectAnalyzerControl.GenerateSelectedItemHandler();
    }

    private void OpenDataFileCallback(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      MyToolWindow tw = this.IDataObjectAnalyzerToolWindow;
      if (null == tw)
      {
        return;
      }

      tw.IDataObjectAnalyzerControl.OpenSelectedItemDataInEditor();
    }

    private void SaveDataCallback(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      MyToolWindow tw = this.IDataObjectAnalyzerToolWindow;
      if (null == tw)
      {
        return;
      }
      tw.IDataObjectAnalyzerControl.SaveSelectedItemDataFormat();
    }

    /// <summary>
    /// This function is the callback used to execute a command when the a menu item is clicked.
    /// See the Initialize method to see how the menu item is associated to this function using
    /// the OleMenuCommandService service and the MenuCommand class.
    /// </summary>
    private void ShowToolWindow(object sender, EventArgs e)
    {
      Debug.Assert( sender != null,"Invalid parameter" );

      // Get the instance number 0 of this tool window. This window is single instance so this instance
      // is actually the only one.
      // The last flag is set to true so that if the tool window does not exists it will be created.
      ToolWindowPane window = this.FindToolWindow(typeof(MyToolWindow), 0, true);
      // FindToolWindow with create set to true should always return a pane; a null result or a
      // missing frame is reported using resource string 109.
      if ((null == window) || (null == window.Frame))
      {
        throw new COMException(GetResourceString(109));
      }

      IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
      ErrorHandler.ThrowOnFailure(windowFrame.Show());
    }
    #endregion
    #region Helper Methods

    private bool ToolWindowVisible
    {
      get
      {
        // The tool window visibility check code produces intermittent COM/OLE asserts
        // Since we don't need it for this app, we just skip it
        // see http://social.msdn.microsoft.com/Forums/en/vsx/thread/05c29eec-3e1e-4e34-945c-32c018aa684e
        MyToolWindow toolwindow = this.IDataObjectAnalyzerToolWindow;
        if (null != toolwindow)
        {
          IVsWindowFrame window = toolwindow.Frame as IVsWindowFrame;
          if (null != window)
          {
            // IsVisible returns S_OK only when the frame is shown, so any other HRESULT counts as
            // hidden.
            return (window.IsVisible() == VSConstants.S_OK);
          }
        }
        return false;
      }
    }

    private MyToolWindow IDataObjectAnalyzerToolWindow
    {
      get
      {
        // Passing false means this only looks up an existing window and returns null if it has not
        // been shown yet.
        return this.FindToolWindow(typeof(MyToolWindow), 0, false) as MyToolWindow;
      }
    }

    /// <summary>
    /// Retrieves the localized resource string of the specified resource name.
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <returns>Localized resource string for the specified resource name</returns>
    public static string GetResourceString(string resourceName)
    {
      string resource;
      IVsResourceManager rm = (IVsResourceManager)GetGlobalService(typeof(SVsResourceManager));
      Guid package = typeof(IDataObjectAnalyzer).GUID;
      // A value of -1 for the culture asks the shell to use its current UI culture.
      int hr = rm.LoadResourceString(ref package, -1, resourceName, out resource);
      ErrorHandler.ThrowOnFailure(hr);
      return resource;
    }

    /// <summary>
    /// Retrieves the localized resource string of the specified resource ID.
    /// </summary>
    /// <param name="resourceID">Resource ID</param>
    /// <returns>Localized resource string for the specified resource ID</returns>
    public static string GetResourceString(int resourceID)
    {
      // Numeric resources are looked up by name in the "#<id>" form, so 109 becomes "#109".
      return GetResourceString(string.Format("#{0}", resourceID.ToString()));
    }
    #endregion
  }
}
