using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using System.Reflection;
using System.Xml.Serialization;
using CalteBex.Logging;

namespace CalteBex.Gadgets.CommandSpy
{
    #region CommandListItemInfo

    [Serializable, XmlRoot("CommandListItemInfo")]
    public class CommandListItemInfo
    {
        /// <summary>
        /// Every value apart from CommandID is stored as a string so that XmlSerializer writes it
        /// exactly as the window shows it; the empty defaults avoid null fields for entries that
        /// have never been set.
        /// </summary>
        public int    CommandID     = 0;
        public string CommandName   = "";
        public string CallCount     = "";
        public string Bindings      = "";
        public string Timestamp     = "";
        public string CommandGuid   = "";
    }

    #endregion

    #region GuidList

    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>    
    internal static class GuidList
    {
        public const string guidCommandSpyPkgString                 = "8715247d-d534-4a25-9d9b-da62ff984bf3";
        public const string guidCommandSpyCmdSetString              = "85986046-d903-4150-8b26-a51e60019560";
        public const string guidToolWindowPersistanceString         = "841c2858-7170-4341-aefa-e22b6e504257";
        public const string guidCommandSpyTWCmdSetString            = "2D62DC68-5675-4610-8977-28B606D54FA5";
        public const string guidGadgetsMainMenuString               = "FD24B235-AE73-47e7-A2EA-F0B7D467A988";
        public const string guidToolsMainMenuString                 = "79162e54-d309-440e-932d-78261748c925";

        /// <summary>
        /// These GUIDs must match the ones declared in the command table, or the shell cannot
        /// connect these commands and menus.
        /// </summary>
        public static readonly Guid guidCommandSpyPkg                 = new Guid(guidCommandSpyPkgString);
        public static readonly Guid guidCommandSpyCmdSet              = new Guid(guidCommandSpyCmdSetString);
        public static readonly Guid guidToolWindowPersistance         = new Guid(guidToolWindowPersistanceString);
        public static readonly Guid guidCommandSpyTWCmdSet            = new Guid(guidCommandSpyTWCmdSetString);
        public static readonly Guid guidGadgetsMainMenu               = new Guid(guidGadgetsMainMenuString);
        public static readonly Guid guidToolsMainMenu                 = new Guid(guidToolsMainMenuString);
    };

    #endregion

    #region MyToolWindow

    [Guid( GuidList.guidToolWindowPersistanceString )]
    public class MyToolWindow : ToolWindowPane
    {
        public MyToolWindow() : base( null )
        {
            SELogging.Write( "Entering constructor of Command Spy tool window", SELoggingPriority.Information );

            // Resource IDs are looked up through GetResourceString, which turns 108 into the name
            // "#108".
            this.Caption = CommandSpy.GetResourceString( 108 );
            // The toolbar ID uses the tool window command set, the same one the toolbar commands
            // are registered under in Initialize.
            this.ToolBar = new CommandID( GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.mnidCommandSpyMenu );
            this.BitmapResourceID = 301;
            this.BitmapIndex = 0;

            // The control is created here rather than in OnToolWindowCreated so that Window and
            // CommandSpyControl are never null once the pane exists.
            m_control = new MyControl();
            m_control.OnRefreshToolbar += new MyControl.RefreshToolbarDelegate(Control_OnRefreshToolbar);
        }

        private void Control_OnRefreshToolbar()
        {
            // The Package property can be null before the pane is sited, and the toolbar refresh
            // is skipped in that case.
            CommandSpy package = (CommandSpy)this.Package;
            if (package != null)
                package.RefreshCommandStatus(null, null);
        }

        public override void OnToolWindowCreated()
        {
            base.OnToolWindowCreated();

            // restore the tool window layout ...
            m_control.RestoreLayout();
        }

        protected override void Dispose(bool disposing)
        {
            SELogging.Write( "Entered Dispose of CommandSpy tool window", SELoggingPriority.Information );

            // save the tool window layout ...
            m_control.SaveLayout();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handle to the tool window contents
        /// </summary>
        private MyControl m_control;

        /// <summary>
        /// Content of the ToolWindow object.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                // The shell hosts the pane through this handle, so m_control must be created in
                // the constructor before the shell first asks for it.
                return m_control;
            }
        }

        /// <summary>
        /// Get method for real ToolWindowControl field of tool window.
        /// </summary>
        public MyControl CommandSpyControl
        {
            get
            {
                return this.m_control;
            }
        }
    }

    #endregion

    #region CommandSpy

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of 
    /// the IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </summary>
    // A Visual Studio component can be registered under different regitry roots; for instance
    // when you debug your package you want to register it in the experimental hive. This
    // attribute specifies the registry root to use if no one is provided to regpkg
    [DefaultRegistryRoot( "Software\\Microsoft\\VisualStudio\\8.0Exp" )]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource( 1000, 1 )]
    // This attribute registers a tool window exposed by this package.
    [ProvideToolWindow( typeof( MyToolWindow ) )]
    // This attribute declares the registry key under which the package state is stored.
    [ProvideLoadKey( "Standard", "1.0", "RocketPack CommandSpy", "CalteBex", 101 )]
    [Guid( GuidList.guidCommandSpyPkgString )]
    public sealed partial class CommandSpy : Package
    {

        #region Private member variables

        const int bitmapResourceID = 300;

        /// <summary>
        /// This object stores the menu for go to bindings, exec command and the optional items
        /// </summary>
        Dictionary<uint, OleMenuCommand> m_menuItems = null;

        /// <summary>
        /// The command events to handle
        /// </summary>
        List<CommandEvents> m_cmdEvents = null;

        #endregion

        /// <summary>
        /// Initializes logging next to the package assembly
        /// </summary>
        public CommandSpy()
        {
            // Logging is initialized in the package folder before anything else so that later
            // steps can already write to the log.
            string location = Assembly.GetExecutingAssembly().Location;
            location = Path.GetDirectoryName( location );
            SELogging.Initialize( location );
            SELogging.Write( "Entering constructor for CommandSpy", SELoggingPriority.Information );
        }

        #region Event Handlers

        /// <summary>
        /// Function that shows the CommandSpy window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowToolWindow(object sender, EventArgs e)
        {
            try
            {
                // Get the instance number 0 of this tool window. This window is single instance so this instance
                // is actually the only one. The last flag is set to true so that if the tool window does not exists it will be created.
                //
                ToolWindowPane window = this.FindToolWindow(typeof(MyToolWindow), 0, true);
                // A missing pane or frame is turned into a COMException so it reaches the same
                // logging and message box path as other failures.
                if ((null == window) || (null == window.Frame))
                {
                    throw new COMException( CommandSpy.GetResourceString( 109 ) );
                }

                IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
                // Show also brings an existing window to the front, so calling this again on an
                // open window does not create a second instance.
                windowFrame.Show();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
                MessageBox.Show( "Unable to show the Command Spy window : " + ex.Message );
            }
        }

        #endregion

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            SELogging.Write( "Entering Initialize for CommandSpy", SELoggingPriority.Information );

            // base.Initialize must run first; it sites the services that GetService uses below.
            base.Initialize();

            try
            {
                // create the dictionary
                m_menuItems = new Dictionary<uint, OleMenuCommand>();

                // Add our command handlers for menu (commands must exist in the .vsct file)
                AddMenuCommandHandler(GuidList.guidCommandSpyCmdSet, (int)PkgCmdIDList.cmdidShowWindow, new EventHandler(ShowToolWindow), null);
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidGotoBindings, new EventHandler(GotoBindingsCallback), null);
                // This is the only command registered with an update handler, and
                // RefreshCommandStatus depends on that.
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidExecCmd, new EventHandler(ExecCommandCallback), new EventHandler(RefreshCommandStatus));
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidOpen, new EventHandler(OpenCallback), null);
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidSave, new EventHandler(SaveCallback), null);
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidClear, new EventHandler(ClearCallback), null);
                AddMenuCommandHandler(GuidList.guidCommandSpyTWCmdSet, (int)PkgCmdIDList.cmdidReport, new EventHandler(ReportCallback), null);

                // Commands are advised only after every menu handler is registered; an exception
                // anywhere in this block skips the remaining steps and is suppressed, so the
                // package loads with only part of its commands.
                AdviseCommands();

                MaybeHideGadgetsMainMenu();
            }
            catch (Exception e)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, e );
            }
        }

        private void MaybeHideGadgetsMainMenu()
        {
            OleMenuCommandService MenuCmdSvc = this.GetService( typeof( IMenuCommandService ) ) as OleMenuCommandService;

            CommandID commandID = new CommandID( GuidList.guidGadgetsMainMenu, (int)PkgCmdIDList.cmdidSEGadgetsMain );
            MenuCmdSvc.FindCommand( commandID );

            commandID = new CommandID( GuidList.guidToolsMainMenu, (int)PkgCmdIDList.cmdidSEToolsMain );
            MenuCommand command = MenuCmdSvc.FindCommand( commandID );

            bool enabled = command.Enabled;
        }

        private void AddMenuCommandHandler( Guid cmdSetGUID, int cmdID, EventHandler eventHandler, EventHandler updateHandler )
        {
            OleMenuCommandService MenuCmdSvc = this.GetService( typeof( IMenuCommandService ) ) as OleMenuCommandService;

            CommandID commandID = new CommandID( cmdSetGUID, cmdID );
            // The update handler may be null, and then the command keeps its default status.
            OleMenuCommand command = new OleMenuCommand( eventHandler, null, updateHandler, commandID );
            MenuCmdSvc.AddCommand( command );

            // The dictionary key is the command ID alone, without its command set GUID, so two
            // commands with the same ID in different sets would make Add throw on the second one.
            m_menuItems.Add( (uint)cmdID, command );
        }

        /// <summary>
        /// Returns true if the Command Spy tool window is currently visible
        /// </summary>
        private bool ToolWindowVisible
        {
            get
            {
                MyToolWindow theWindow = CommandSpyToolWindow;
                if (theWindow != null)
                {
                    IVsWindowFrame windowFrame = theWindow.Frame as IVsWindowFrame;
                    if (windowFrame != null)
                        return VSConstants.S_OK == windowFrame.IsVisible();
                }

                return false;
            }
        }

        private MyToolWindow CommandSpyToolWindow
        {
            // The last argument is false, so this never creates the window and returns null when
            // it has not been created yet; callers that dereference it rely on the window having
            // been shown before.
            get { return this.FindToolWindow(typeof(MyToolWindow), 0, false) as MyToolWindow; }
        }

        public static string GetResourceString( string resourceName )
        {
            string resourceValue;
            IVsResourceManager resourceManager = (IVsResourceManager)GetGlobalService( typeof( SVsResourceManager ) );

            Guid packageGuid = typeof( CommandSpy ).GUID;
            // The package GUID picks the satellite resources of this package; a failing HRESULT is
            // turned into an exception, so callers never get a null string back silently.
            int hr = resourceManager.LoadResourceString( ref packageGuid, -1, resourceName, out resourceValue );
            ErrorHandler.ThrowOnFailure( hr );
            return resourceValue;
        }

        public static string GetResourceString( int resourceID )
        {
            // For example, resourceID 108 becomes the resource name "#108".
            return GetResourceString( String.Format( "#{0}", resourceID ) );
        }

        #region Update handlers

        public void RefreshCommandStatus( object sender, EventArgs e )
        {
            OleMenuCommand command = null;
            // This reads the tool window with create set to false, so it assumes the window
            // already exists; MyToolWindow also calls this method directly through
            // Control_OnRefreshToolbar, with null sender and args.
            MyControl control = CommandSpyToolWindow.CommandSpyControl;

            // Only cmdidExecCmd has an update handler, so only its Enabled state follows the list
            // selection; the other entries in m_menuItems keep their defaults.
            command = m_menuItems[PkgCmdIDList.cmdidExecCmd];
            command.Enabled = control.IsItemSelected;
        }

        #endregion

        /// <summary>
        /// Handler for when command events are fired
        /// </summary>
        /// <param name="Guid">The command GUID</param>
        /// <param name="ID">The command ID</param>
        /// <param name="CustomIn">Custom input parameters</param>
        /// <param name="CustomOut">Custom output parameters</param>
        private void cmdEvent_AfterExecute(string Guid, int ID, object CustomIn, object CustomOut)
        {
            try
            {
                DTE dte = (DTE)GetService( typeof( DTE ) );
                // The DTE resolves the executed command from its GUID string and numeric ID; if
                // the lookup or the update throws, the exception is suppressed here, so one
                // unknown command never breaks the command event chain.
                Command cmd = dte.Commands.Item( Guid, ID );
                // This assumes the tool window already exists; FindToolWindow is called with
                // create set to false, and a null result ends up in the suppressing catch below.
                CommandSpyToolWindow.CommandSpyControl.UpdateCommandEntry( cmd );

            }
            catch (Exception e)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, e );
            }
        }

        /// <summary>
        /// Opens the keyboard options tab of the Options dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotoBindingsCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing GotoBindings command", SELoggingPriority.Information);
                DTE dte = (DTE)this.GetService(typeof(DTE));

                string dialog_command = "Tools.Options";
                string keyboard_page_guid = "BAFF6A1A-0CF2-11d1-8C8D-0000F87570EE";

                // The second argument is passed to Tools.Options to select a page in the Options
                // dialog.
                dte.ExecuteCommand( dialog_command, keyboard_page_guid );
                // The list is refreshed after the dialog returns, so bindings changed in the
                // dialog show up in the window.
                CommandSpyToolWindow.CommandSpyControl.UpdateListItems();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );

                // tell the user..
                string msg = "Unable to show the options dialog.";
                MessageBox.Show( null, msg, "Command Spy", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Executes the stated command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecCommandCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing ExecCommand command", SELoggingPriority.Information);
                CommandSpyToolWindow.CommandSpyControl.ExecuteSelectedCommand();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
            }
        }

        /// <summary>
        /// Loads session data from a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing Open command", SELoggingPriority.Information);
                CommandSpyToolWindow.CommandSpyControl.LoadSessionData();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
            }
        }

        /// <summary>
        /// Saves session data to a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing Save command", SELoggingPriority.Information);
                CommandSpyToolWindow.CommandSpyControl.SaveSessionData();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
            }
        }

        /// <summary>
        /// Clears the session data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing Clear command", SELoggingPriority.Information);
                CommandSpyToolWindow.CommandSpyControl.ClearSessionData();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
            }
        }

        /// <summary>
        /// Reports the key bindings for the session data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportCallback(object sender, EventArgs e)
        {
            try
            {
                SELogging.Write("Executing Report command", SELoggingPriority.Information);
                CommandSpyToolWindow.CommandSpyControl.ReportSessionKeyBindings();
            }
            catch (Exception ex)
            {
                SELogging.HandleException( SEExceptionPolicy.ExpectedException, ex );
            }
        }


        #endregion

    }

    #endregion

    #region PkgCmdIDList

    static class PkgCmdIDList
    {
        public const uint mnidCommandSpyMenu = 0x0130;          // Tool window toolbar
        public const uint cmdidShowWindow    = 0x0101;          // VS.Frame.View.CommandSpy
        public const uint cmdidGotoBindings  = 0x0102;          // Goto Key Bindings
        public const uint cmdidExecCmd       = 0x0103;          // Execute command
        public const uint cmdidOpen          = 0x0104;          // Load session data from file
        public const uint cmdidSave          = 0x0105;          // Save session data to file
        public const uint cmdidClear         = 0x0106;          // Clear session data
        public const uint cmdidReport        = 0x0107;          // Report key bindings while exiting session
        /// <summary>
        /// These two IDs share the value 0x1000; they stay apart only because each one is used with
        /// a different command set GUID.
        /// </summary>
        public const uint cmdidSEGadgetsMain = 0x1000;          // CalteBex | Gadgets main menu
        public const uint cmdidSEToolsMain   = 0x1000;          // CalteBex | Gadgets | Tools main menu
    };
    #endregion

}
