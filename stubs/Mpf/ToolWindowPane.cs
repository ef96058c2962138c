// Stand-in for the MPF's ToolWindowPane (see Package.cs): a pane whose Window control the host shows in a frame.
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public class ToolWindowPane : IDisposable
    {
        string m_caption;

        public ToolWindowPane(IServiceProvider provider) { }

        /// <summary>The window title; a frame that exists shows the new one at once.</summary>
        public string Caption
        {
            get { return m_caption; }
            set
            {
                m_caption = value;
                IVsWindowFrame frame = Frame as IVsWindowFrame;
                if (frame != null)
                    frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
            }
        }

        public object Frame { get; set; }
        public Package Package { get; internal set; }
        public CommandID ToolBar { get; set; }
        public int ToolBarLocation { get; set; }
        public int BitmapResourceID { get; set; }
        public int BitmapIndex { get; set; }

        /// <summary>The control the host puts in the frame.</summary>
        public virtual IWin32Window Window { get { return null; } }

        public virtual void OnToolWindowCreated() { }

        protected object GetService(Type serviceType)
        {
            return Package == null ? null : ((IServiceProvider)Package).GetService(serviceType);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                IDisposable control = Window as IDisposable;
                if (control != null)
                    control.Dispose();
            }
        }
    }
}
