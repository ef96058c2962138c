// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the automation model (DTE).
// Plain classes with only the members the product calls, turned into the EnvDTE interfaces by ComProxy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace CalteBex.Ide
{
    public partial class DteImpl
    {
        readonly IdeForm m_ide;
        readonly List<CommandEventsImpl> m_commandEvents = new List<CommandEventsImpl>();

        public DteImpl(IdeForm ide)
        {
            m_ide = ide;
            Object = ComProxy.Wrap<DTE>(this, typeof(EnvDTE80.DTE2));
        }

        /// <summary>This object as EnvDTE.DTE.</summary>
        public DTE Object { get; private set; }

        public string RegistryRoot { get { return IdeForm.RegistryRoot; } }

        public Commands Commands { get { return ComProxy.Wrap<Commands>(new CommandsImpl(m_ide)); } }

        public Events Events { get { return ComProxy.Wrap<Events>(this, typeof(EnvDTE80.Events2)); } }

        public object CommandBars { get { return ComProxy.Wrap<CommandBars>(new CommandBarsImpl(m_ide)); } }

        public EnvDTE.Windows Windows { get { return ComProxy.Wrap<EnvDTE.Windows>(new WindowsImpl(m_ide)); } }

        /// <summary>Runs a command by its name; its argument reaches it as the command's argument.</summary>
        public void ExecuteCommand(string CommandName, string CommandArgs)
        {
            CommandItem command = m_ide.Commands.FindByName(CommandName);
            if (command == null)
                throw new ArgumentException("Command \"" + CommandName + "\" is not available.");
            m_ide.Ui(() => m_ide.Commands.Execute(command.Guid, command.Id, string.IsNullOrEmpty(CommandArgs) ? null : CommandArgs));
        }

        /// <summary>The events of one command, or of all when guid is empty and id 0 (Events.CommandEvents).</summary>
        public CommandEvents get_CommandEvents(string Guid, int ID)
        {
            var events = new CommandEventsImpl(string.IsNullOrEmpty(Guid) ? System.Guid.Empty : new Guid(Guid), ID);
            lock (m_commandEvents)
                m_commandEvents.Add(events);
            return ComProxy.Wrap<CommandEvents>(events, typeof(_dispCommandEvents_Event), typeof(_CommandEvents));
        }

        public void RaiseAfterExecute(Guid guid, int id, object arg)
        {
            CommandEventsImpl[] all;
            lock (m_commandEvents)
                all = m_commandEvents.ToArray();
            foreach (CommandEventsImpl events in all)
                if ((events.Guid == Guid.Empty && events.ID == 0) || (events.Guid == guid && events.ID == id))
                    events.RaiseAfterExecute(guid.ToString("B").ToUpperInvariant(), id, arg);
        }
    }

    public class CommandEventsImpl
    {
        public CommandEventsImpl(Guid guid, int id)
        {
            Guid = guid;
            ID = id;
        }

        public Guid Guid { get; private set; }
        public int ID { get; private set; }
        public event _dispCommandEvents_AfterExecuteEventHandler AfterExecute;
        /// <summary>
        /// This event is never raised in this stub. Visual Studio raises BeforeExecute before each
        /// command it runs.
        /// </summary>
        public event _dispCommandEvents_BeforeExecuteEventHandler BeforeExecute;

        public void RaiseAfterExecute(string guid, int id, object arg)
        {
            if (AfterExecute != null)
                AfterExecute(guid, id, arg, null);
        }
    }

    /// <summary>DTE.Commands: the IDE's own commands and every package command of the command tables.</summary>
    public class CommandsImpl : IEnumerable
    {
        readonly IdeForm m_ide;

        public CommandsImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public int Count { get { return m_ide.Commands.Buttons.Count(); } }

        /// <summary>A command by name, or by its command set GUID and ID.</summary>
        public Command Item(object index, int ID)
        {
            CommandItem item = index is string && ID == -1 ? m_ide.Commands.FindByName((string)index) : null;
            Guid guid;
            if (item == null && Guid.TryParse(index as string, out guid))
                item = m_ide.Commands.Find(guid, ID);
            if (item == null || item.Kind != "Button")
                throw new ArgumentException("The command is not available.");
            return ComProxy.Wrap<Command>(new CommandImpl(item));
        }

        public IEnumerator GetEnumerator()
        {
            return m_ide.Commands.Buttons.Select(b => ComProxy.Wrap<Command>(new CommandImpl(b))).ToList().GetEnumerator();
        }
    }

    public class CommandImpl
    {
        readonly CommandItem m_item;

        public CommandImpl(CommandItem item)
        {
            m_item = item;
        }

        public string Name { get { return m_item.Name ?? ""; } }
        public string LocalizedName { get { return Name; } }
        public string Guid { get { return m_item.Guid.ToString("B").ToUpperInvariant(); } }
        public int ID { get { return m_item.Id; } }
        /// <summary>
        /// Always true here. In Visual Studio, IsAvailable reports whether the command is currently
        /// enabled.
        /// </summary>
        public bool IsAvailable { get { return true; } }
        public object Bindings { get { return m_item.Bindings.Cast<object>().ToArray(); } }
    }

    /// <summary>DTE.Windows: the Output window by its kind GUID.</summary>
    public partial class WindowsImpl
    {
        public const string OutputWindowKind = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}";
        readonly IdeForm m_ide;

        public WindowsImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public Window Item(object index)
        {
            if (string.Equals(index as string, OutputWindowKind, StringComparison.OrdinalIgnoreCase))
                return ComProxy.Wrap<Window>(new OutputToolWindow(m_ide));
            // Only the Output window is found here. Visual Studio's Windows.Item also takes a
            // numeric index and the kind GUIDs of other windows.
            throw new ArgumentException("No such window.");
        }

        class OutputToolWindow
        {
            readonly IdeForm m_ide;

            public OutputToolWindow(IdeForm ide)
            {
                m_ide = ide;
            }

            public object Object { get { return ComProxy.Wrap<OutputWindow>(m_ide.Output); } }
            public string Caption { get { return "Output"; } }
            public string ObjectKind { get { return OutputWindowKind; } }
            /// <summary>
            /// Always true here. In Visual Studio, Visible tells whether the window is shown and
            /// can also be set.
            /// </summary>
            public bool Visible { get { return true; } }
        }
    }

    /// <summary>The CommandBars of the main menu bar, over the menu strip's items.</summary>
    public class CommandBarsImpl
    {
        readonly IdeForm m_ide;

        public CommandBarsImpl(IdeForm ide)
        {
            m_ide = ide;
        }

        public CommandBar ActiveMenuBar { get { return ComProxy.Wrap<CommandBar>(this); } }

        public CommandBarControls Controls { get { return ComProxy.Wrap<CommandBarControls>(new CommandBarControlsImpl(m_ide)); } }

        class CommandBarControlsImpl : IEnumerable
        {
            readonly IdeForm m_ide;

            public CommandBarControlsImpl(IdeForm ide)
            {
                m_ide = ide;
            }

            public int Count { get { return m_ide.Ui(() => m_ide.MainMenu.Items.Count); } }

            public IEnumerator GetEnumerator()
            {
                return m_ide.Ui(() => m_ide.MainMenu.Items.Cast<ToolStripItem>().ToList())
                    .Select(i => ComProxy.Wrap<CommandBarControl>(new CommandBarControlImpl(m_ide, i))).ToList().GetEnumerator();
            }
        }

        class CommandBarControlImpl
        {
            readonly IdeForm m_ide;
            readonly ToolStripItem m_item;

            public CommandBarControlImpl(IdeForm ide, ToolStripItem item)
            {
                m_ide = ide;
                m_item = item;
            }

            public string Caption
            {
                get { return m_ide.Ui(() => m_item.Text); }
                set { m_ide.Ui(() => m_item.Text = value); }
            }

            public bool Visible
            {
                get { return m_ide.Ui(() => m_item.Available); }
                set { m_ide.Ui(() => m_item.Available = value); }
            }
        }
    }
}
