using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using CalteBex.Logging;
using CalteBex.SubclassedEditor.MessageHandlers;

namespace CalteBex.SubclassedEditor
{
	/// <summary>
	/// Subclasses the window of an editor's text view. Each message goes to the enabled handlers'
	/// PreHandleMessage, then to the editor itself, then to their PostHandleMessage, in the order
	/// the handlers were added.
	/// </summary>
	public class EditorViewWindow : NativeWindow, IDisposable
	{
		private IVsWindowFrame m_windowFrame;
		private IVsTextView m_textView;
		private Window m_window;
		private bool m_isActive;
		private List<string> m_handlerNames;
		private Dictionary<string, BaseMessageHandler> m_messageHandlers;

		/// <summary>
		/// Takes the text view of the frame and subclasses its window; a frame without a text view
		/// leaves Handle zero.
		/// </summary>
		public EditorViewWindow(IVsWindowFrame pFrame)
		{
			m_windowFrame = pFrame;
			m_handlerNames = new List<string>();
			m_messageHandlers = new Dictionary<string, BaseMessageHandler>();

			m_textView = VsShellUtilities.GetTextView(pFrame);
			m_window = VsShellUtilities.GetWindowObject(pFrame);
			if (m_textView != null)
				AssignHandle(m_textView.GetWindowHandle());
		}

		/// <summary>
		/// The automation window of the editor, or null when the frame has none.
		/// </summary>
		public Window Window
		{
			get
			{
				return m_window;
			}
		}

		/// <summary>
		/// Set by the editor manager on the editor whose window is shown last.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return m_isActive;
			}

			set
			{
				m_isActive = value;
			}
		}

		/// <summary>
		/// Initializes the handler for this editor and adds it under the name; a handler already
		/// added under that name is disposed and replaced. Returns false, adding nothing, when the
		/// handler fails to initialize.
		/// </summary>
		public bool AddMessageHandler(string name, BaseMessageHandler handler)
		{
			if (!handler.Initialize(Handle, m_windowFrame))
				return false;

			BaseMessageHandler old;
			if (m_messageHandlers.TryGetValue(name, out old))
				old.Dispose();
			else
				m_handlerNames.Add(name);
			m_messageHandlers[name] = handler;
			return true;
		}

		/// <summary>
		/// The handler added under the name, or null.
		/// </summary>
		public BaseMessageHandler GetMessageHandler(string name)
		{
			BaseMessageHandler handler;
			if (m_messageHandlers.TryGetValue(name, out handler))
				return handler;
			return null;
		}

		protected override void WndProc(ref Message m)
		{
			// A copy, since a handler may add handlers while it handles the message.
			List<BaseMessageHandler> handlers = new List<BaseMessageHandler>();
			foreach (string name in m_handlerNames)
				handlers.Add(m_messageHandlers[name]);

			foreach (BaseMessageHandler handler in handlers)
			{
				if (!handler.IsEnabled)
					continue;
				try
				{
					handler.PreHandleMessage(ref m);
				}
				catch (Exception ex)
				{
					SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
				}
			}

			base.WndProc(ref m);

			foreach (BaseMessageHandler handler in handlers)
			{
				if (!handler.IsEnabled)
					continue;
				try
				{
					handler.PostHandleMessage(ref m);
				}
				catch (Exception ex)
				{
					SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
				}
			}
		}

		/// <summary>
		/// Disposes every handler and gives the window back to the editor.
		/// </summary>
		public void Dispose()
		{
			foreach (string name in m_handlerNames)
				m_messageHandlers[name].Dispose();
			m_handlerNames.Clear();
			m_messageHandlers.Clear();

			if (Handle != IntPtr.Zero)
				ReleaseHandle();
		}
	}
}
