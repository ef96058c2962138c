// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the component UI manager
// (SOleComponentUIManager), through which a control shows a context menu of the command tables at a
// screen point, its commands going to the control's command target first.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace CalteBex.Ide
{
    public class ComponentUIManagerImpl
    {
        readonly IdeForm m_ide;

        public ComponentUIManagerImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        /// <summary>The context menu shown last.</summary>
        public ContextMenuStrip ContextMenu { get; private set; }

        public int ShowContextMenu(uint dwCompRole, ref Guid rclsidActive, int nMenuId, POINTS[] pos, IOleCommandTarget pCmdTrgtActive)
        {
            Guid guid = rclsidActive;
            m_ide.Ui(() =>
            {
                ContextMenu = m_ide.Commands.BuildContextMenu(guid, nMenuId, pCmdTrgtActive);
                ContextMenu.Show(new Point(pos[0].x, pos[0].y));
            });
            return VSConstants.S_OK;
        }
    }
}
