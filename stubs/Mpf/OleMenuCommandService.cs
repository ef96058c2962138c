// Stand-in for the MPF's OleMenuCommandService and OleMenuCommand (see Package.cs).
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public class OleMenuCommandService : MenuCommandService, IOleCommandTarget
    {
        public OleMenuCommandService(System.IServiceProvider serviceProvider) : base(serviceProvider) { }

        /// <summary>Shows a context menu of the command tables through IVsUIShell; its commands come back here.</summary>
        public override void ShowContextMenu(CommandID menuID, int x, int y)
        {
            var shell = (Microsoft.VisualStudio.Shell.Interop.IVsUIShell)GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell));
            if (shell == null)
                return;
            Guid guid = menuID.Guid;
            var points = new[] { new Microsoft.VisualStudio.Shell.Interop.POINTS { x = (short)x, y = (short)y } };
            ErrorHandler.ThrowOnFailure(shell.ShowContextMenu(0, ref guid, menuID.ID, points, this));
        }

        /// <summary>
        /// pCmdText is ignored in this stub, so OleMenuCommand.Text never reaches the host; the
        /// library's service writes the command's text there when the host asks for it.
        /// </summary>
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            for (int i = 0; i < cCmds; i++)
            {
                MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)prgCmds[i].cmdID));
                if (command == null)
                    return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
                prgCmds[i].cmdf = (uint)command.OleStatus;
            }
            return VSConstants.S_OK;
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            MenuCommand command = FindCommand(new CommandID(pguidCmdGroup, (int)nCmdID));
            if (command == null)
                return (int)Constants.OLECMDERR_E_NOTSUPPORTED;
            // pvaIn and pvaOut are dropped here; the library passes them to an OleMenuCommand's
            // handler.
            command.Invoke();
            return VSConstants.S_OK;
        }
    }

    public class OleMenuCommand : MenuCommand
    {
        EventHandler m_beforeQueryStatus;

        public OleMenuCommand(EventHandler invokeHandler, CommandID id) : base(invokeHandler, id) { }

        public OleMenuCommand(EventHandler invokeHandler, EventHandler changeHandler, CommandID id)
            : base(invokeHandler, id)
        {
            if (changeHandler != null)
                CommandChanged += changeHandler;
        }

        public OleMenuCommand(EventHandler invokeHandler, EventHandler changeHandler, EventHandler beforeQueryStatus, CommandID id)
            : this(invokeHandler, changeHandler, id)
        {
            m_beforeQueryStatus = beforeQueryStatus;
        }

        /// <summary>Raised each time the host asks the command's status, before it reads it.</summary>
        public event EventHandler BeforeQueryStatus
        {
            add { m_beforeQueryStatus += value; }
            remove { m_beforeQueryStatus -= value; }
        }

        /// <summary>The caption the host shows; null keeps the command table's.</summary>
        public virtual string Text { get; set; }

        public override int OleStatus
        {
            get
            {
                if (m_beforeQueryStatus != null)
                    m_beforeQueryStatus(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }
    }
}
