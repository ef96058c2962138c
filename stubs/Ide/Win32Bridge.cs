// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: its side of the Windows API
// stand-in (stubs/Win32). Delivers SendMessage / PostMessage to WinForms windows through Mono's
// XplatUI.SendMessage, answers ClientToScreen, and tells the registered clipboard viewer
// (WM_DRAWCLIPBOARD) when the clipboard changes.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalteBex.Ide
{
    public static class Win32Bridge
    {
        public const int WM_DRAWCLIPBOARD = 0x0308;
        delegate IntPtr HostCallback(int op, IntPtr hwnd, IntPtr msg, IntPtr wparam, IntPtr lparam);

        static HostCallback s_callback;   // kept alive while the library holds it
        static Control s_ui;

        [DllImport("user32")]
        static extern void Win32Host_SetCallback(HostCallback callback);

        [DllImport("user32")]
        static extern IntPtr Win32Host_GetClipboardViewer();

        /// <summary>Registers the IDE with the library; calls reach windows on the UI thread of the control.</summary>
        public static void Register(Control ui)
        {
            s_ui = ui;
            s_callback = Callback;
            Win32Host_SetCallback(s_callback);
        }

        /// <summary>Tells the first clipboard viewer that the clipboard changed.</summary>
        public static void NotifyClipboardViewer()
        {
            IntPtr viewer = Win32Host_GetClipboardViewer();
            if (viewer != IntPtr.Zero)
                Deliver(viewer, WM_DRAWCLIPBOARD, IntPtr.Zero, IntPtr.Zero);
        }

        static IntPtr Callback(int op, IntPtr hwnd, IntPtr msg, IntPtr wparam, IntPtr lparam)
        {
            switch (op)
            {
                case 1:
                    return Deliver(hwnd, (int)msg, wparam, lparam);
                case 2:
                    s_ui.BeginInvoke((Action)(() => Deliver(hwnd, (int)msg, wparam, lparam)));
                    return (IntPtr)1;
                case 3:
                    Control control = Control.FromHandle(hwnd) ?? Control.FromChildHandle(hwnd);
                    if (control == null)
                        return IntPtr.Zero;
                    int[] xy = new int[2];
                    Marshal.Copy(msg, xy, 0, 2);
                    Point screen = (Point)s_ui.Invoke((Func<Point>)(() => control.PointToScreen(new Point(xy[0], xy[1]))));
                    Marshal.Copy(new[] { screen.X, screen.Y }, 0, msg, 2);
                    return (IntPtr)1;
                case 4:
                    return Invalidate(hwnd, msg) ? (IntPtr)1 : IntPtr.Zero;
            }
            return IntPtr.Zero;
        }

        /// <summary>InvalidateRect: the window repaints the area (all of its client area for no rect); at once on the
        /// UI thread (so a paint under way covers it), else queued there.</summary>
        static bool Invalidate(IntPtr hwnd, IntPtr rect)
        {
            Control control = Control.FromHandle(hwnd);
            if (control == null)
                return false;
            Rectangle area = control.ClientRectangle;
            if (rect != IntPtr.Zero)
            {
                int[] ltrb = new int[4];
                Marshal.Copy(rect, ltrb, 0, 4);
                area = Rectangle.FromLTRB(ltrb[0], ltrb[1], ltrb[2], ltrb[3]);
            }
            if (s_ui.InvokeRequired)
                s_ui.BeginInvoke((Action)(() => control.Invalidate(area)));
            else
                control.Invalidate(area);
            return true;
        }

        /// <summary>Sends a message to a window's procedure, on the UI thread.</summary>
        static IntPtr Deliver(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            if (s_ui.InvokeRequired)
                return (IntPtr)s_ui.Invoke((Func<IntPtr>)(() => Deliver(hwnd, msg, wparam, lparam)));
            // A Windows control takes a button-down message's button from the message; Mono's reads the
            // button state (MK_LBUTTON, MK_RBUTTON, MK_MBUTTON) in wParam, so it is set there.
            int button = Array.IndexOf(new[] { 0x0201, 0x0204, 0x0207 }, msg);
            if (button >= 0)
                wparam = (IntPtr)((long)wparam | new[] { 0x01, 0x02, 0x10 }[button]);
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msgType = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo send = xplat.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
            return (IntPtr)send.Invoke(null, new object[] { hwnd, Enum.ToObject(msgType, msg), wparam, lparam });
        }
    }
}
