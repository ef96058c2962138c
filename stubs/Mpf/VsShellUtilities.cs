// Stand-in for the MPF's VsShellUtilities (see Package.cs): what the product calls of it.
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public static class VsShellUtilities
    {
        /// <summary>The text view of a document frame (VSFPROPID_DocView), or null.</summary>
        public static IVsTextView GetTextView(IVsWindowFrame windowFrame)
        {
            object docView;
            if (windowFrame == null || ErrorHandler.Failed(windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView)))
                return null;
            IVsCodeWindow codeWindow = docView as IVsCodeWindow;
            if (codeWindow != null)
            {
                IVsTextView view;
                codeWindow.GetPrimaryView(out view);
                return view;
            }
            return docView as IVsTextView;
        }

        /// <summary>The automation window of a frame (VSFPROPID_ExtWindowObject), or null.</summary>
        public static EnvDTE.Window GetWindowObject(IVsWindowFrame windowFrame)
        {
            object window;
            if (windowFrame == null || ErrorHandler.Failed(windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_ExtWindowObject, out window)))
                return null;
            return window as EnvDTE.Window;
        }
    }
}
