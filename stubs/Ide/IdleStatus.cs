// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: as Visual Studio asks the
// status of the commands it shows whenever it is idle, the toolbar of the tab shown is refreshed then.
using System.Linq;
using System.Windows.Forms;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;

namespace CalteBex.Ide
{
    public partial class IdeForm
    {
        void UpdateShownToolbars()
        {
            TabPage page = m_tabs.SelectedTab;
            if (page == null || IsDisposed)
                return;
            foreach (ToolStrip strip in page.Controls.OfType<ToolStrip>())
                Commands.RefreshItems(strip.Items, strip.Tag as OleInterop.IOleCommandTarget);
        }
    }
}
