using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalteBex.Ide;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>
    /// The stand-in IDE, started once for the whole test run on a UI thread of its own with every
    /// package of bin/ loaded, as the program starts it. Tests act on it through Ui (Invoke) and Post
    /// (BeginInvoke, for commands that open a modal dialog).
    /// </summary>
    public static class TestIde
    {
        static IdeForm s_ide;
        static readonly object s_lock = new object();
        static readonly SynchronizationContext s_uiContext = new UiContext();

        public static IdeForm Ide
        {
            get
            {
                lock (s_lock)
                {
                    if (s_ide == null)
                    {
                        var ready = new ManualResetEvent(false);
                        WindowsFormsSynchronizationContext.AutoInstall = false;
                        var thread = new Thread(() =>
                        {
                            SynchronizationContext.SetSynchronizationContext(s_uiContext);
                            var ide = new IdeForm();
                            ide.Load += (s, e) => ready.Set();
                            ide.LoadPackages();
                            s_ide = ide;
                            Application.Run(ide);
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start();
                        ready.WaitOne(30000);
                    }
                    return s_ide;
                }
            }
        }

        public static T Ui<T>(Func<T> func)
        {
            T result = default(T);
            Ide.Invoke(OnUi(() => result = func()));
            return result;
        }

        public static void Ui(Action action)
        {
            Ide.Invoke(OnUi(action));
        }

        public static void Post(Action action)
        {
            Ide.BeginInvoke(OnUi(action));
        }

        /// <summary>
        /// Mono runs an Invoke'd delegate under the caller's SynchronizationContext (the test's), and its
        /// WindowsFormsSynchronizationContext posts to the thread that made the first control (a test's, when a
        /// test made one before the IDE): the UI thread keeps a context of its own (not replaced by Mono, AutoInstall
        /// off), so that a BackgroundWorker started there completes on the UI thread, as in Visual Studio.
        /// </summary>
        static Action OnUi(Action action)
        {
            return () =>
            {
                SynchronizationContext.SetSynchronizationContext(s_uiContext);
                action();
            };
        }

        /// <summary>What posted callbacks threw: Mono's BeginInvoke keeps it for an EndInvoke, where Visual Studio's .NET raises Application.ThreadException.</summary>
        public static readonly System.Collections.Generic.List<Exception> PostErrors = new System.Collections.Generic.List<Exception>();

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Ide.BeginInvoke((Action)(() => { try { d(state); } catch (Exception e) { PostErrors.Add(e); } })); }
            public override void Send(SendOrPostCallback d, object state) { Ide.Invoke(d, state); }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        /// <summary>Waits, letting the IDE run, until the condition holds on its UI thread.</summary>
        public static void WaitUntil(Func<bool> condition, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!Ui(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The IDE did not get there in time.");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for a dialog (a form other than the main window) and returns it.</summary>
        public static Form WaitForDialog(Func<Form, bool> match = null)
        {
            Form found = null;
            WaitUntil(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != s_ide && f.Visible && (match == null || match(f)))) != null);
            return found;
        }

        /// <summary>A caption of the gadgets menus, as the core package names it (GADGETS_CAPTION, TOOLS_CAPTION).</summary>
        public static string CoreCaption(string constant)
        {
            return (string)typeof(RPCorePackage).GetField(constant, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetRawConstantValue();
        }

        /// <summary>Runs a command by its DTE name and waits until the IDE is idle again.</summary>
        public static void Execute(string name, string args = "")
        {
            Ui(() => Ide.Dte.ExecuteCommand(name, args));
        }
    }
}
