/*
 * Keeps one EditorViewWindow per open text editor view, keyed by the view's window handle. The
 * singleton's constructor sets up logging in the assembly's folder and subscribes to running
 * document table events. A window show creates and registers a view when needed, raising
 * OnEditorCreated before the view is added, then marks only the shown view IsActive. A window hide
 * raises OnEditorClosed, disposes the view and removes it. Dispose unsubscribes and then disposes
 * every remaining view, raising OnEditorManagerPreDispose for each first.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Reflection;
using System.Drawing;
using CalteBex.Logging;
using System.IO;
using System.Drawing.Imaging;

namespace CalteBex.SubclassedEditor
{
	/// <summary>
	/// Carries the view that a create, close or pre-dispose event refers to.
	/// </summary>
	public class EditorManagerEventArgs : EventArgs
	{
		private EditorViewWindow m_editorViewWindow;

		public EditorManagerEventArgs(EditorViewWindow editorViewWindow)
		{
			m_editorViewWindow = editorViewWindow;
		}

		public EditorViewWindow EditorView
		{
			get
			{
				return m_editorViewWindow;
			}
		}
	}

	/// <summary>
	/// Carries the rectangle a renderer asks its listeners to redraw.
	/// </summary>
	public class RefreshViewEventArgs : EventArgs
	{
		private Rectangle m_invalidRect;


		public RefreshViewEventArgs(Rectangle invalidRect)
		{
			m_invalidRect = invalidRect;
		}

		public Rectangle InvalidRect
		{
			get
			{
				return m_invalidRect;
			}
		}
	}

	public class EditorManager : IVsRunningDocTableEvents, IDisposable
	{
		// Singleton instance of this class
		private static EditorManager m_instance = new EditorManager();

		public delegate void EditorCreatedDelegate(object sender, EditorManagerEventArgs e);
		public delegate void EditorClosedDelegate(object sender, EditorManagerEventArgs e);
		public delegate void EditorManagerPreDisposeDelegate(object sender, EditorManagerEventArgs e);

		public event EditorCreatedDelegate OnEditorCreated;
		public event EditorClosedDelegate OnEditorClosed;
		public event EditorManagerPreDisposeDelegate OnEditorManagerPreDispose;

		/// <summary>
		/// The cookie returned by AdviseRunningDocTableEvents; Dispose needs it to unsubscribe, and
		/// it stays 0 if the table service was unavailable.
		/// </summary>
		private uint m_RDTCookie = 0;
		/// <summary>
		/// Keys are window handles cast to int; the show and hide handlers look views up by the
		/// text view's handle.
		/// </summary>
		private Dictionary<int, EditorViewWindow> m_editors;
		
		/// <summary>
		/// This class is implemented as a singleton. Only allow a private constructor
		/// so that outside code cannot create instances.
		/// </summary>
		private EditorManager()
		{
			string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			filePath = Path.GetDirectoryName(filePath);
			SELogging.Initialize(filePath);
			SELogging.Write("Entering constructor for Editor Manager", SELoggingPriority.Debug);

			m_editors = new Dictionary<int, EditorViewWindow>();

			IVsRunningDocumentTable rdt = (IVsRunningDocumentTable)Package.GetGlobalService(typeof(SVsRunningDocumentTable));
			if (rdt != null)
			{
				// Without this subscription none of the show or hide handlers below are called, so
				// no views are ever tracked.
				rdt.AdviseRunningDocTableEvents(this, out m_RDTCookie);
			}
		}

		public static EditorManager Instance
		{
			get
			{
				return m_instance;
			}
		}

		public Dictionary<int, EditorViewWindow> Editors
		{
			get
			{
				return m_editors;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			IVsRunningDocumentTable rdt = (IVsRunningDocumentTable)Package.GetGlobalService(typeof(SVsRunningDocumentTable));
			if (rdt != null)
			{
				rdt.UnadviseRunningDocTableEvents(m_RDTCookie);
			}

			// The event fires before each Dispose so handlers still see a live view; the
			// dictionary is cleared only after the loop, because removing entries during
			// enumeration would throw.
			foreach (int key in m_editors.Keys)
			{
				EditorViewWindow editorView = m_editors[key];
				if (OnEditorManagerPreDispose != null)
					OnEditorManagerPreDispose(this, new EditorManagerEventArgs(editorView));
				editorView.Dispose();
			}
			m_editors.Clear();
		}

		#endregion

		#region IVsRunningDocTableEvents Members

		int IVsRunningDocTableEvents.OnAfterAttributeChange(uint docCookie, uint grfAttribs)
		{
			return VSConstants.S_OK;
		}

		int IVsRunningDocTableEvents.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
		{
			if (pFrame != null)
			{
				IVsTextView textView = VsShellUtilities.GetTextView(pFrame);
				if (textView == null)
					return VSConstants.S_OK;

				int editorHwnd = (int)textView.GetWindowHandle();

				if (m_editors.ContainsKey(editorHwnd))
				{
					EditorViewWindow editorView = m_editors[editorHwnd];
					if (editorView != null)
					{
						if (OnEditorClosed != null)
							OnEditorClosed(this, new EditorManagerEventArgs(editorView));
						editorView.Dispose();
					}
					// The entry is removed even if its value was null, so a later show of this
					// window creates a new view.
					m_editors.Remove(editorHwnd);
				}
			}

			return VSConstants.S_OK;
		}

		int IVsRunningDocTableEvents.OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
		{
			return VSConstants.S_OK;
		}

		int IVsRunningDocTableEvents.OnAfterSave(uint docCookie)
		{
			return VSConstants.S_OK;
		}

		int IVsRunningDocTableEvents.OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
		{
			if (pFrame != null)
			{
				int editorHwnd = 0;

				// A view is created on first show, and again on a later show of a window whose view
				// was disposed when it was hidden; other shows look up the existing one by handle.
				IVsTextView shownView = VsShellUtilities.GetTextView(pFrame);
				if (fFirstShow != 0 || (shownView != null && !m_editors.ContainsKey((int)shownView.GetWindowHandle())))
				{
					// If the new view has no DTE window or document, it is disposed and the method
					// returns before the IsActive pass below.
					EditorViewWindow editorView = new EditorViewWindow(pFrame);
					if (editorView.Window == null ||
						editorView.Window.Document == null)
					{
						editorView.Dispose();
						return VSConstants.S_OK;
					}

					editorHwnd = (int)editorView.Handle;
					if (OnEditorCreated != null)
						OnEditorCreated(this, new EditorManagerEventArgs(editorView));
					// Dictionary.Add throws if this handle is already registered; handlers of
					// OnEditorCreated run before this line, so they do not yet find the view in
					// Editors.
					m_editors.Add(editorHwnd, editorView);
				}
				else
				{
					IVsTextView textView = VsShellUtilities.GetTextView(pFrame);
					if (textView == null)
						return VSConstants.S_OK;

					editorHwnd = (int)textView.GetWindowHandle();
				}

				// Make sure no other editor manager threads are running, only a single thread can be active at a time
				foreach (int key in m_editors.Keys)
				{
					EditorViewWindow editorView = m_editors[key];
					// Exactly the view whose handle matches is active; if no key matches, every
					// view ends up inactive.
					if (key == editorHwnd)
						editorView.IsActive = true;
					else
						editorView.IsActive = false;
				}
			}

			return VSConstants.S_OK;
		}

		int IVsRunningDocTableEvents.OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
		{
			return VSConstants.S_OK;
		}

		#endregion
	}

}
