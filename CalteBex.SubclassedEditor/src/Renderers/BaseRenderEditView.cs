/*
 * Abstract base for overlays drawn onto an editor view. Initialize stores the view handle, window
 * frame, text view and DTE window for Render implementations to use. A subclass calls
 * RaiseRefreshViewEvent with a rectangle to ask subscribers to redraw. Locked and IsEnabled both
 * start true, and Dispose here does nothing.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell;

namespace CalteBex.SubclassedEditor.Renderers
{
	public abstract class BaseRenderEditView : IDisposable
	{
		public delegate void RefreshViewDelegate(object sender, RefreshViewEventArgs args);

		public event RefreshViewDelegate OnRefreshView;

		protected IntPtr m_editorViewHwnd;
		protected IVsWindowFrame m_windowFrame;
		protected EnvDTE.Window m_window;
		protected IVsTextView m_textView;
		protected ExtendedGraphics m_extendedGraphics;

		protected bool m_locked = true;
		protected bool m_isEnabled = true;

		public BaseRenderEditView()
		{
			m_extendedGraphics = new ExtendedGraphics();
		}

		public virtual void Dispose()
		{
		}

		public virtual bool Initialize(IntPtr editorViewHwnd, IVsWindowFrame pFrame)
		{
			m_editorViewHwnd = editorViewHwnd;
			m_windowFrame = pFrame;
			m_textView = VsShellUtilities.GetTextView(m_windowFrame);
			m_window = VsShellUtilities.GetWindowObject(m_windowFrame);

			return true;
		}

		protected void RaiseRefreshViewEvent(System.Drawing.Rectangle invalidRect)
		{
			// With no subscribers, the request is dropped.
			if (OnRefreshView != null)
				OnRefreshView(this, new RefreshViewEventArgs(invalidRect));
		}

		public abstract bool Render(System.Drawing.Graphics g);

		public virtual bool Locked
		{
			get
			{
				return m_locked;
			}

			set
			{
				m_locked = value;
			}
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
	}
}
