// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the command tables.
// Reads each package's .vsct (menus, groups, buttons, placements) beside the IDE's own commands,
// builds the main menu, tool window toolbars and context menus from them, asks command status and
// executes commands, raising CommandEvents.AfterExecute for every command executed.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;

namespace CalteBex.Ide
{
    /// <summary>A menu, toolbar, context menu, group or button of a command table.</summary>
    public class CommandItem
    {
        public Guid Guid;
        public int Id;
        public string Kind;            // Menu, Group, Button
        public string Type;            // Menu, Toolbar, Context, Button
        public int Priority;
        public string Text;
        public string Name;            // the DTE name
        public bool DynamicItemStart;
        public bool DefaultInvisible;
        public Package Owner;
        public Action Action;          // the IDE's own commands
        public Keys Shortcut;
        public string[] Bindings = new string[0];
        public readonly List<KeyValuePair<Guid, int>> Parents = new List<KeyValuePair<Guid, int>>();
    }

    public class CommandTable
    {
        public static readonly Guid GuidSHLMainMenu = new Guid("d309f791-903f-11d0-9efc-00aa00b1e0b0");
        public static readonly Guid GuidVSStd97 = VSConstants.GUID_VSStandardCommandSet97;
        // The IDE's own menus and groups, as a command table names them (guidSHLMainMenu).
        public static readonly Dictionary<string, int> ShellIds = new Dictionary<string, int>
        {
            { "IDM_VS_TOOL_MAINMENU", 0x0001 }, { "IDG_VS_MM_TOOLSADDINS", 0x0002 },
            { "IDM_VS_MENU_FILE", 0x0080 }, { "IDM_VS_MENU_EDIT", 0x0081 }, { "IDM_VS_MENU_VIEW", 0x0082 },
            { "IDM_VS_MENU_TOOLS", 0x0085 }, { "IDM_VS_MENU_HELP", 0x0088 },
            { "IDG_VS_WNDO_OTRWNDWS1", 0x0082 }, { "IDG_VS_VIEW_DEFAULT", 0x0082 },
            { "IDG_VS_TOOLS_OPTIONS", 0x0085 }, { "IDG_VS_TOOLS_EXT_TOOLS", 0x0085 }, { "IDG_VS_HELP_ABOUT", 0x0088 },
        };

        readonly List<CommandItem> m_items = new List<CommandItem>();
        readonly IdeForm m_ide;

        public CommandTable(IdeForm ide)
        {
            m_ide = ide;
        }

        public IEnumerable<CommandItem> Items { get { return m_items; } }

        public IEnumerable<CommandItem> Buttons { get { return m_items.Where(i => i.Kind == "Button"); } }

        public CommandItem Find(Guid guid, int id)
        {
            return m_items.FirstOrDefault(i => i.Guid == guid && i.Id == id && i.Kind != "Group")
                ?? m_items.FirstOrDefault(i => i.Guid == guid && i.Id == id);
        }

        public CommandItem FindByName(string name)
        {
            return Buttons.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>One of the IDE's own commands or menus.</summary>
        public CommandItem AddOwn(string kind, Guid guid, int id, string text, string name, Guid parentGuid, int parentId, Action action, Keys shortcut = Keys.None)
        {
            var item = new CommandItem { Kind = kind, Type = kind == "Button" ? "Button" : "Menu", Guid = guid, Id = id, Text = text, Name = name, Action = action, Shortcut = shortcut, Priority = m_items.Count };
            if (shortcut != Keys.None)
                item.Bindings = new[] { "Global::" + new KeysConverter().ConvertToInvariantString(shortcut) };
            item.Parents.Add(new KeyValuePair<Guid, int>(parentGuid, parentId));
            m_items.Add(item);
            return item;
        }

        /// <summary>Reads a .vsct command table of a package.</summary>
        public void Load(Stream vsct, Package owner)
        {
            XDocument doc = XDocument.Load(vsct);
            var guids = new Dictionary<string, Guid> { { "guidSHLMainMenu", GuidSHLMainMenu }, { "guidVSStd97", GuidVSStd97 } };
            var ids = new Dictionary<string, int>();
            foreach (XElement sym in doc.Descendants().Where(e => e.Name.LocalName == "GuidSymbol"))
            {
                guids[(string)sym.Attribute("name")] = new Guid((string)sym.Attribute("value"));
                foreach (XElement id in sym.Elements().Where(e => e.Name.LocalName == "IDSymbol"))
                    ids[(string)sym.Attribute("name") + ":" + (string)id.Attribute("name")] = ParseNumber((string)id.Attribute("value"));
            }
            Func<XElement, Guid> guidOf = e => guids[(string)e.Attribute("guid")];
            Func<XElement, int> idOf = e =>
            {
                string g = (string)e.Attribute("guid"), i = (string)e.Attribute("id");
                int v;
                // In Visual Studio each IDG_VS group in ShellIds is a separate group. Here every
                // such group carries the number of its menu, so an item placed in it is placed as
                // if in that menu. A shell id that is not in ShellIds must parse as a number, or
                // ParseNumber throws.
                if (ids.TryGetValue(g + ":" + i, out v) || ShellIds.TryGetValue(i, out v))
                    return v;
                return ParseNumber(i);
            };

            foreach (XElement e in doc.Descendants())
            {
                string kind = e.Name.LocalName;
                // Only these four elements are read, so the KeyBindings, Bitmaps, Combos and
                // VisibilityConstraints of a .vsct are ignored. Package commands therefore get no
                // shortcuts, icons or context-based visibility in this stub, unlike in Visual
                // Studio.
                if (kind != "Menu" && kind != "Group" && kind != "Button" && kind != "CommandPlacement")
                    continue;
                Guid guid = guidOf(e);
                int id = idOf(e);
                CommandItem item = kind == "CommandPlacement" ? m_items.FirstOrDefault(i => i.Guid == guid && i.Id == id) : null;
                if (item == null)
                {
                    item = new CommandItem { Kind = kind == "CommandPlacement" ? "Button" : kind, Guid = guid, Id = id, Owner = owner };
                    item.Type = (string)e.Attribute("type") ?? (kind == "Group" ? "Group" : "Button");
                    item.Priority = ParseNumber((string)e.Attribute("priority") ?? "0");
                    string flags = string.Join(" ", e.Elements().Where(f => f.Name.LocalName == "CommandFlag").Select(f => f.Value));
                    item.DynamicItemStart = flags.Contains("DynamicItemStart");
                    item.DefaultInvisible = flags.Contains("DefaultInvisible");
                    XElement strings = e.Elements().FirstOrDefault(s => s.Name.LocalName == "Strings");
                    if (strings != null)
                    {
                        Func<string, string> text = n => strings.Elements().Where(s => s.Name.LocalName == n).Select(s => s.Value).FirstOrDefault();
                        item.Text = text("ButtonText");
                        item.Name = text("CanonicalName") ?? text("CommandName") ?? Regex.Replace(item.Text ?? "", @"[^\w]", "");
                    }
                    m_items.Add(item);
                }
                XElement parent = e.Elements().FirstOrDefault(p => p.Name.LocalName == "Parent");
                if (parent != null)
                    item.Parents.Add(new KeyValuePair<Guid, int>(guidOf(parent), idOf(parent)));
            }
        }

        static int ParseNumber(string s)
        {
            s = s.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
        }

        /// <summary>The items placed in a menu, through its groups, in priority order; null marks a group's end.</summary>
        public List<CommandItem> Children(Guid guid, int id)
        {
            var result = new List<CommandItem>();
            var direct = m_items.Where(i => i.Kind != "Group" && i.Parents.Any(p => p.Key == guid && p.Value == id)).OrderBy(i => i.Priority).ToList();
            result.AddRange(direct);
            foreach (CommandItem group in m_items.Where(i => i.Kind == "Group" && i.Parents.Any(p => p.Key == guid && p.Value == id)).OrderBy(i => i.Priority))
            {
                var members = m_items.Where(i => i.Kind != "Group" && i.Parents.Any(p => p.Key == group.Guid && p.Value == group.Id)).OrderBy(i => i.Priority).ToList();
                if (members.Count == 0)
                    continue;
                if (result.Count > 0)
                    result.Add(null);
                result.AddRange(members);
            }
            return result;
        }

        #region Status and execution

        /// <summary>The command of a package's command service, or null.</summary>
        public MenuCommand FindMenuCommand(Guid guid, int id, Package preferred = null)
        {
            var cid = new CommandID(guid, id);
            foreach (Package package in new[] { preferred }.Concat(m_ide.Packages))
            {
                MenuCommand command = package == null ? null : package.MenuService.FindCommand(cid);
                if (command != null)
                    return command;
            }
            return null;
        }

        /// <summary>The OLECMDF flags and text of a command: the command target first, then the packages.</summary>
        public uint QueryStatus(Guid guid, int id, IOleCommandTarget target, out string text)
        {
            CommandItem item = Find(guid, id);
            text = item == null ? null : item.Text;
            if (item != null && item.Action != null)
                return (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
            if (target != null)
            {
                var cmds = new[] { new OLECMD { cmdID = (uint)id } };
                if (target.QueryStatus(ref guid, 1, cmds, IntPtr.Zero) == VSConstants.S_OK)
                    return cmds[0].cmdf;
            }
            MenuCommand command = FindMenuCommand(guid, id, item == null ? null : item.Owner);
            if (command == null)
                return 0;
            uint flags = (uint)command.OleStatus;
            var ole = command as OleMenuCommand;
            if (ole != null && ole.Text != null)
                text = ole.Text;
            return flags;
        }

        /// <summary>Runs a command: the command target first, then the IDE's own, then the packages'.</summary>
        public bool Execute(Guid guid, int id, object arg = null, IOleCommandTarget target = null)
        {
            CommandItem item = Find(guid, id);
            bool done = false;
            if (target != null)
            {
                // The argument is not passed to the command target, since pvaIn stays empty.
                // Visual Studio hands a command's argument to Exec through pvaIn.
                IntPtr pvaIn = IntPtr.Zero;
                done = target.Exec(ref guid, (uint)id, 0, pvaIn, IntPtr.Zero) == VSConstants.S_OK;
            }
            if (!done && item != null && item.Action != null)
            {
                m_ide.CommandArgument = arg;
                item.Action();
                done = true;
            }
            if (!done)
            {
                MenuCommand command = FindMenuCommand(guid, id, item == null ? null : item.Owner);
                // As Visual Studio, ask the command's status (its BeforeQueryStatus) before running it.
                if (command != null && (command.OleStatus & (int)OLECMDF.OLECMDF_ENABLED) != 0)
                {
                    command.Invoke(arg);
                    done = true;
                }
            }
            if (done)
            {
                m_ide.Dte.RaiseAfterExecute(guid, id, arg);
                m_ide.UpdateCommandUI();
            }
            return done;
        }

        #endregion

        #region Menus

        /// <summary>Fills a menu's items from the table, asking their status each time it opens.</summary>
        public void FillMenu(ToolStripItemCollection items, Guid guid, int id, IOleCommandTarget target)
        {
            foreach (CommandItem child in Children(guid, id))
            {
                if (child == null)
                {
                    items.Add(new ToolStripSeparator());
                    continue;
                }
                var menuItem = new ToolStripMenuItem(child.Text) { Tag = child };
                if (child.Kind == "Menu")
                {
                    CommandItem sub = child;
                    FillMenu(menuItem.DropDownItems, sub.Guid, sub.Id, target);
                    menuItem.DropDownOpening += (s, e) => RefreshItems(((ToolStripMenuItem)s).DropDownItems, target);
                }
                else
                {
                    if (child.Shortcut != Keys.None)
                        menuItem.ShortcutKeyDisplayString = child.Bindings[0].Substring("Global::".Length);
                    menuItem.Click += (s, e) => Execute(((CommandItem)((ToolStripItem)s).Tag).Guid, ((CommandItem)((ToolStripItem)s).Tag).Id, null, target);
                }
                items.Add(menuItem);
            }
        }

        /// <summary>Asks the status of each command of a menu or toolbar, expanding dynamic items.</summary>
        public void RefreshItems(ToolStripItemCollection items, IOleCommandTarget target)
        {
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().Where(i => i.Name == "dynamic").ToList())
                items.Remove(item);
            foreach (ToolStripItem item in items.Cast<ToolStripItem>().ToList())
            {
                var command = item.Tag as CommandItem;
                if (command == null || command.Kind != "Button")
                    continue;
                string text;
                uint flags = QueryStatus(command.Guid, command.Id, target, out text);
                Apply(item, flags, text, command.DefaultInvisible);
                if (!command.DynamicItemStart)
                    continue;
                int index = items.IndexOf(item);
                for (int i = 1; ; i++)
                {
                    flags = QueryStatus(command.Guid, command.Id + i, target, out text);
                    if (flags == 0 || (flags & (uint)OLECMDF.OLECMDF_INVISIBLE) != 0)
                        break;
                    var extra = item is ToolStripMenuItem ? (ToolStripItem)new ToolStripMenuItem(text) : new ToolStripButton(text);
                    extra.Name = "dynamic";
                    extra.Tag = new CommandItem { Kind = "Button", Guid = command.Guid, Id = command.Id + i, Text = text, Owner = command.Owner };
                    extra.Click += (s, e) => Execute(((CommandItem)((ToolStripItem)s).Tag).Guid, ((CommandItem)((ToolStripItem)s).Tag).Id, null, target);
                    Apply(extra, flags, text, false);
                    items.Insert(++index, extra);
                }
            }
        }

        /// <summary>
        /// Shows a command's status on its item. Only what changed is set, so an update that finds
        /// nothing new causes no repaint.
        /// </summary>
        public static void Apply(ToolStripItem item, uint flags, string text, bool defaultInvisible)
        {
            bool supported = (flags & (uint)OLECMDF.OLECMDF_SUPPORTED) != 0;
            bool visible = supported ? (flags & (uint)OLECMDF.OLECMDF_INVISIBLE) == 0 : !defaultInvisible;
            bool enabled = (flags & (uint)OLECMDF.OLECMDF_ENABLED) != 0;
            bool latched = (flags & (uint)OLECMDF.OLECMDF_LATCHED) != 0;
            if (item.Available != visible)
                item.Available = visible;
            if (item.Enabled != enabled)
                item.Enabled = enabled;
            if (text != null && item.Text != text)
                item.Text = text;
            var menuItem = item as ToolStripMenuItem;
            if (menuItem != null && menuItem.Checked != latched)
                menuItem.Checked = latched;
            var button = item as ToolStripButton;
            if (button != null && button.Checked != latched)
                button.Checked = latched;
        }

        /// <summary>The toolbar of a tool window: one button per command of the toolbar's groups; their status is asked once the frame shows.</summary>
        public ToolStrip BuildToolbar(CommandID toolbar, IOleCommandTarget target)
        {
            var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Tag = target };
            foreach (CommandItem child in Children(toolbar.Guid, toolbar.ID))
            {
                if (child == null)
                {
                    strip.Items.Add(new ToolStripSeparator());
                    continue;
                }
                // Buttons show only their text. Visual Studio shows a toolbar command's icon
                // unless its command flags ask for text.
                var button = new ToolStripButton(child.Text) { Tag = child, DisplayStyle = ToolStripItemDisplayStyle.Text };
                button.Click += (s, e) => Execute(((CommandItem)((ToolStripItem)s).Tag).Guid, ((CommandItem)((ToolStripItem)s).Tag).Id, null, target);
                strip.Items.Add(button);
            }
            return strip;
        }

        /// <summary>A context menu of the table; its commands go to the target first.</summary>
        public ContextMenuStrip BuildContextMenu(Guid guid, int id, IOleCommandTarget target)
        {
            var menu = new ContextMenuStrip();
            FillMenu(menu.Items, guid, id, target);
            RefreshItems(menu.Items, target);
            return menu;
        }

        #endregion
    }
}
