/*
 * Base class for per-editor message handlers. Initialize caches the window frame, its text view,
 * the DTE window and the text view's window handle for subclasses to use. PreHandleMessage and
 * PostHandleMessage do nothing here and are meant to be overridden. IsEnabled starts true.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;

namespace CalteBex.SubclassedEditor.MessageHandlers
{
	public class BaseMessageHandler : IDisposable
	{
		protected IVsWindowFrame m_windowFrame;
		protected IVsTextView m_textView;
		protected Window m_window;
		protected IntPtr m_hwnd;

		protected bool m_isEnabled = true;

		public BaseMessageHandler()
		{

		}

		public virtual bool Initialize(IntPtr editorViewHwnd, IVsWindowFrame pFrame)
		{
			m_windowFrame = pFrame;
			m_textView = VsShellUtilities.GetTextView(m_windowFrame);
			m_window = VsShellUtilities.GetWindowObject(m_windowFrame);
			// The handle comes from the text view, not from the editorViewHwnd argument.
			m_hwnd = m_textView.GetWindowHandle();
			return true;
		}

		public virtual void Dispose()
		{
		}

		public virtual bool IsEnabled 
		{ 
			get
			{
				return m_isEnabled;
			}

			set
			{
				m_isEnabled = value;
			}
		}
	
		public virtual void PreHandleMessage(ref System.Windows.Forms.Message m)
		{
		}
	
		public virtual void PostHandleMessage(ref System.Windows.Forms.Message m)
		{
		}

	}
}
