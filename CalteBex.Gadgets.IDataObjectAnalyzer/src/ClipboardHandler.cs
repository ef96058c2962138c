/*
 * Hooks a window into the Win32 clipboard viewer chain and raises ClipboardChanged whenever the
 * clipboard contents change. The constructor registers the window and remembers the next viewer in
 * the chain. The owning window must pass each message it receives to HandleWindowsMessage. That
 * method fires the event and forwards the notification, and it keeps the next-viewer handle
 * current as other viewers leave. Dispose takes the window out of the chain by linking its
 * predecessor to the stored next viewer.
 */
using System;
using System.Windows.Forms;

namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
    public class ClipboardHandler : IDisposable
    {
        public event EventHandler ClipboardChanged;

        public ClipboardHandler(IntPtr hWnd)
        {
            m_hWnd = hWnd;
            // The returned handle is the next viewer in the chain and is zero when no other viewer
            // exists; every later forward goes to it.
            m_nextHWnd = SetClipboardViewer(hWnd);
        }

        public void Dispose()
        {
            // Without this call the chain keeps pointing at this window after it is gone, and
            // viewers after it stop receiving notifications.
            ChangeClipboardChain(m_hWnd, m_nextHWnd);
        }

        public const int WM_DRAWCLIPBOARD = 0x0308;
        public const int WM_CHANGECBCHAIN = 0x030D;

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int PostMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        private IntPtr m_hWnd,m_nextHWnd;

        public void HandleWindowsMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_DRAWCLIPBOARD:
                    {
                        if (ClipboardChanged != null)
                        {
                            ClipboardChanged(this, EventArgs.Empty);
                        }
                        // The notification is passed on so that the viewers after this one also
                        // learn of the change.
                        PostMessage(m_nextHWnd, m.Msg, m.WParam, m.LParam);
                        break;
                    }
                case WM_CHANGECBCHAIN:
                    {
                        // When the leaving window is the direct successor, this window splices in
                        // that window's own successor, carried in LParam, and forwards nothing.
                        if (m.WParam == m_nextHWnd)
                        {
                            m_nextHWnd = m.LParam;
                        }
                        else
                        {
                            // Any other removal is passed down the chain at once, so the viewer
                            // before the leaving window relinks before the removal completes.
                            SendMessage(m_nextHWnd, m.Msg, m.WParam, m.LParam);
                        }
                        break;
                    }
            }
        }
    }
}
