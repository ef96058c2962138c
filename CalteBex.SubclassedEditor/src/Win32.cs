using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace CalteBex.SubclassedEditor
{
	/// <summary>
	/// The window messages and user32 functions the message handlers and the painter use.
	/// </summary>
	public class Win32
	{
		public const int WM_PAINT = 0x000F;
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		public const int WM_CHAR = 0x0102;
		public const int WM_HSCROLL = 0x0114;
		public const int WM_VSCROLL = 0x0115;
		public const int WM_MOUSEMOVE = 0x0200;
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_LBUTTONUP = 0x0202;
		public const int WM_MBUTTONUP = 0x0208;
		public const int WM_MOUSEWHEEL = 0x020A;

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;
		}

		private Win32()
		{
		}

		/// <summary>
		/// The low 16 bits of a message parameter, signed: the x of a mouse message's LParam.
		/// </summary>
		public static short LOWORD(int value)
		{
			return (short)(value & 0xFFFF);
		}

		/// <summary>
		/// The high 16 bits of a message parameter, signed: the y of a mouse message's LParam.
		/// </summary>
		public static short HIWORD(int value)
		{
			return (short)((value >> 16) & 0xFFFF);
		}

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Marks the whole client area of the window for repainting (lpRect null).
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

		[DllImport("user32.dll")]
		public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		/// <summary>
		/// The screen position of a point of the window's client area.
		/// </summary>
		public static Point ClientToScreen(IntPtr hWnd, Point client)
		{
			POINT pt = new POINT();
			pt.X = client.X;
			pt.Y = client.Y;
			ClientToScreen(hWnd, ref pt);
			return new Point(pt.X, pt.Y);
		}
	}
}
