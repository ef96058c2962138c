using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalteBex.Logging;
using CalteBex.SubclassedEditor.Renderers;

namespace CalteBex.SubclassedEditor.MessageHandlers
{
	/// <summary>
	/// Paints the enabled renderers into the editor after the editor has painted, over its text,
	/// or under it when EditorTextOnTop is set. Renderers paint in the order they were added.
	/// </summary>
	public class PaintHandler : BaseMessageHandler
	{
		private bool m_editorTextOnTop;
		private List<string> m_rendererNames;
		private Dictionary<string, BaseRenderEditView> m_renderers;
		private int m_caretLine = -1;
		private int m_caretColumn = -1;

		public PaintHandler()
		{
			m_rendererNames = new List<string>();
			m_renderers = new Dictionary<string, BaseRenderEditView>();
		}

		/// <summary>
		/// When set the editor's text is drawn over the renderers, else the renderers over the
		/// text.
		/// </summary>
		public bool EditorTextOnTop
		{
			get
			{
				return m_editorTextOnTop;
			}

			set
			{
				m_editorTextOnTop = value;
				RefreshView();
			}
		}

		/// <summary>
		/// Initializes the renderer for this editor and paints it from now on under the name; one
		/// added before under that name is disposed and replaced.
		/// </summary>
		public void AddRenderer(string name, BaseRenderEditView renderer)
		{
			renderer.Initialize(m_hwnd, m_windowFrame);

			BaseRenderEditView old;
			if (m_renderers.TryGetValue(name, out old))
			{
				old.OnRefreshView -= Renderer_OnRefreshView;
				old.Dispose();
			}
			else
			{
				m_rendererNames.Add(name);
			}
			m_renderers[name] = renderer;
			renderer.OnRefreshView += Renderer_OnRefreshView;
			RefreshView();
		}

		/// <summary>
		/// Stops painting every renderer, disposing them when asked to.
		/// </summary>
		public void ClearRenderers(bool dispose)
		{
			foreach (string name in m_rendererNames)
			{
				BaseRenderEditView renderer = m_renderers[name];
				renderer.OnRefreshView -= Renderer_OnRefreshView;
				if (dispose)
					renderer.Dispose();
			}
			m_rendererNames.Clear();
			m_renderers.Clear();
			RefreshView();
		}

		public override void Dispose()
		{
			ClearRenderers(true);
		}

		#region Overrides

		public override void PreHandleMessage(ref Message m)
		{
			// The renderers paint over the whole view, so the editor must paint all of it too,
			// else what they painted last time would stay under the new paint.
			if (m.Msg == Win32.WM_PAINT && m_rendererNames.Count > 0)
				Win32.InvalidateRect(m_hwnd, IntPtr.Zero, false);
		}

		public override void PostHandleMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case Win32.WM_PAINT:
					Paint();
					break;

				case Win32.WM_KEYDOWN:
				case Win32.WM_KEYUP:
				case Win32.WM_CHAR:
				case Win32.WM_LBUTTONDOWN:
				case Win32.WM_LBUTTONUP:
				case Win32.WM_MOUSEMOVE:
					// Renderers follow the caret, but the editor does not always repaint when the
					// caret moves.
					if (m_rendererNames.Count > 0)
					{
						int line, column;
						m_textView.GetCaretPos(out line, out column);
						if (line != m_caretLine || column != m_caretColumn)
							RefreshView();
					}
					break;
			}
		}

		#endregion

		private void Renderer_OnRefreshView(object sender, RefreshViewEventArgs args)
		{
			RefreshView();
		}

		/// <summary>
		/// Has the editor repaint its whole view; callable from any thread.
		/// </summary>
		private void RefreshView()
		{
			if (m_hwnd != IntPtr.Zero)
				Win32.InvalidateRect(m_hwnd, IntPtr.Zero, true);
		}

		private void Paint()
		{
			if (m_rendererNames.Count == 0)
				return;

			m_textView.GetCaretPos(out m_caretLine, out m_caretColumn);
			using (Graphics g = Graphics.FromHwnd(m_hwnd))
			{
				if (m_editorTextOnTop)
					PaintUnderText(g);
				else
					Render(g);
			}
		}

		private void Render(Graphics g)
		{
			foreach (string name in m_rendererNames)
			{
				BaseRenderEditView renderer = m_renderers[name];
				if (!renderer.IsEnabled)
					continue;
				try
				{
					renderer.Render(g);
				}
				catch (Exception ex)
				{
					SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
				}
			}
		}

		/// <summary>
		/// Takes what the editor painted from the screen, paints the renderers over it and then
		/// its text again, without its background, over them.
		/// </summary>
		private void PaintUnderText(Graphics g)
		{
			Size size = Size.Truncate(g.VisibleClipBounds.Size);
			if (size.Width <= 0 || size.Height <= 0)
				return;

			using (Bitmap view = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
			{
				using (Graphics viewGraphics = Graphics.FromImage(view))
				{
					viewGraphics.CopyFromScreen(Win32.ClientToScreen(m_hwnd, Point.Empty), Point.Empty, size);
					using (Bitmap text = TextOf(view))
					{
						Render(viewGraphics);
						viewGraphics.DrawImageUnscaled(text, 0, 0);
					}
				}
				g.DrawImageUnscaled(view, 0, 0);
			}
		}

		/// <summary>
		/// The editor's painting without its background: each pixel keeps its colour, opaque as
		/// far as it differs from the background (the colour most pixels of the left edge have,
		/// where text rarely reaches), so the edges of smoothed letters blend in.
		/// </summary>
		private static Bitmap TextOf(Bitmap view)
		{
			Bitmap text = new Bitmap(view);
			Rectangle all = new Rectangle(Point.Empty, text.Size);
			BitmapData data = text.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			int[] pixels = new int[data.Stride / 4 * data.Height];
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

			Dictionary<int, int> counts = new Dictionary<int, int>();
			int background = pixels[0];
			for (int y = 0; y < data.Height; y++)
			{
				int argb = pixels[y * data.Stride / 4];
				int count;
				counts.TryGetValue(argb, out count);
				counts[argb] = ++count;
				if (count > counts[background])
					background = argb;
			}

			for (int i = 0; i < pixels.Length; i++)
			{
				int difference = 0;
				for (int shift = 0; shift < 24; shift += 8)
					difference = Math.Max(difference, Math.Abs(((pixels[i] >> shift) & 0xFF) - ((background >> shift) & 0xFF)));
				pixels[i] = (Math.Min(255, difference * 2) << 24) | (pixels[i] & 0xFFFFFF);
			}

			Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			text.UnlockBits(data);
			return text;
		}
	}
}
