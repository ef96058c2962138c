/*
 * Adds copy-on-select and middle-click paste to an editor view. When the left button is released,
 * any selected text is copied with Edit.Copy and a note is shown on the status bar. When the
 * middle button is released, a simulated left click moves the caret to the clicked point, and
 * Edit.Paste then runs asynchronously.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Windows.Forms;

namespace CalteBex.SubclassedEditor.MessageHandlers
{
	public class MouseSelectionHandler : BaseMessageHandler
	{
		private delegate void PasteSelectionDelegate();
		private IVsStatusbar m_statusBar;
		private DateTime m_lastPasteTimestamp;
		private bool m_reentry;
		private PasteSelectionDelegate m_pasteSelectionDelegate;

		public MouseSelectionHandler()
		{
			m_statusBar = (IVsStatusbar)Package.GetGlobalService(typeof(SVsStatusbar));
			m_lastPasteTimestamp = DateTime.MinValue;
			m_pasteSelectionDelegate = new PasteSelectionDelegate(PasteSelection);
		}

		#region Overrides

		public override void PostHandleMessage(ref Message m)
		{
			// The flag is set only while the simulated clicks are being sent, so any message
			// handled meanwhile is ignored instead of starting another copy or paste.
			if (m_reentry)
				return;
			
			if (m.Msg == Win32.WM_LBUTTONUP)
			{
				CaptureSelection();
			}
			else if (m.Msg == Win32.WM_MBUTTONUP)
			{
				// Mouse messages pack x in the low word and y in the high word of LParam; a click
				// at (0, 0) is skipped.
				short x = Win32.LOWORD((int)m.LParam);
				short y = Win32.HIWORD((int)m.LParam);
				if (x > 0 || y > 0)
				{
					// Move the caret to the clicked point with a simulated
					// left click, then paste there
					m_reentry = true;
					Win32.SendMessage(m_hwnd, Win32.WM_LBUTTONDOWN, m.WParam, m.LParam);
					Win32.SendMessage(m_hwnd, Win32.WM_LBUTTONUP, m.WParam, m.LParam);
					m_reentry = false;
					m_pasteSelectionDelegate.BeginInvoke(null, null);
				}
			}
		}

		#endregion

		#region Misc Methods

		private void CaptureSelection()
		{
			string sel = "";
			DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
			m_textView.GetSelectedText(out sel);
			// Copying only a non-empty selection keeps a plain click from overwriting the
			// clipboard.
			if (sel.Length > 0)
			{
				dte.ExecuteCommand("Edit.Copy", "");
				if (m_statusBar != null)
					m_statusBar.SetText("Copied text to clipboard.");
			}
		}

		private void PasteSelection()
		{
			try
			{
				TimeSpan sinceLastPaste = DateTime.Now.Subtract(m_lastPasteTimestamp);
				// The timestamp starts at DateTime.MinValue, so the first paste always passes;
				// another paste within 500 ms of it is dropped, and any exception from the paste
				// is swallowed.
				if (sinceLastPaste.TotalMilliseconds > 500)
				{
					// Hack to fix the nested nature of the processing for
					// the this message
					m_lastPasteTimestamp = DateTime.Now;

					DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
					dte.ExecuteCommand("Edit.Paste", "");
				}

			}
			catch
			{

			}
		}
		#endregion
	}
}
