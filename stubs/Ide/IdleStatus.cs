// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: asking the status of the
// shown toolbar's commands again whenever the IDE is idle, as Visual Studio does, so a button follows
// what its package's status handler says (a selection made in a tool window enables a button).
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        /// <summary>
        /// The dynamic items are left to UpdateCommandUI. A status handler that throws counts as a
        /// failed QueryStatus: the button keeps its state.
        /// </summary>
        void UpdateCommandUIOnIdle(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                Application.Idle -= UpdateCommandUIOnIdle;
                return;
            }
            if (InvokeRequired || m_tabs.SelectedTab == null)
                return;
            TabPage page = m_tabs.SelectedTab;
            foreach (ToolStrip strip in page.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>()).Concat(page.Controls.OfType<ToolStrip>()))
                foreach (ToolStripItem item in strip.Items)
                {
                    var command = item.Tag as CommandItem;
                    if (command == null || command.Kind != "Button" || command.DynamicItemStart || item.Name == "dynamic")
                        continue;
                    string text;
                    uint flags;
                    try
                    {
                        flags = Commands.QueryStatus(command.Guid, command.Id, strip.Tag as IOleCommandTarget, out text);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    CommandTable.Apply(item, flags, text, command.DefaultInvisible);
                }
        }
    }
}
