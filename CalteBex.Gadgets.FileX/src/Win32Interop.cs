using System;
using System.Runtime.InteropServices;

namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// The Windows API calls of the file explorer: screen coordinates for the context menu and
    /// the shell's icons for file types.
    /// </summary>
    class Win32Interop
    {
        /// <summary>
        /// A point in pixels, as user32 takes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// What SHGetFileInfo fills in; the bool constructor only gives a cleared structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            public SHFILEINFO(bool clear)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0;
                szDisplayName = "";
                szTypeName = "";
            }
        }

        /// <summary>
        /// The SHGFI_ flags of SHGetFileInfo.
        /// </summary>
        [Flags]
        public enum SHGFI : uint
        {
            Icon = 0x000000100,
            SmallIcon = 0x000000001,
            UseFileAttributes = 0x000000010
        }

        /// <summary>
        /// Turns a point in a window's client area into screen coordinates, in place.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        /// <summary>
        /// Information about a file or, with UseFileAttributes, about any file of that name's
        /// type; with Icon the caller owns the icon and frees it with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
