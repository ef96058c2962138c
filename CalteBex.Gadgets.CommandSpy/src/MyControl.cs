#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using CalteBex.Logging;
using System.ComponentModel.Design;
#endregion

namespace CalteBex.Gadgets.CommandSpy
{
    public class MyControl : UserControl
    {
        #region Member Variables
        const int MAX_USED_AND_UNBOUND_COUNT = 10;

        private enum ALERT_LEVEL : int
        {
            OK = 0,
            Alert = 1,
            Warning = 2,
            Serious = 3,
            Critical = 4,
        }

        public delegate void RefreshToolbarDelegate();
        private RefreshToolbarDelegate RefreshToolbarEvent;

        private ListViewUtility m_listViewUtility;
        private ListViewSettings m_listViewSettings;
        #endregion

        #region Properties and Events
        public event RefreshToolbarDelegate OnRefreshToolbar
        {
            add { RefreshToolbarEvent += value; }
            remove { RefreshToolbarEvent -= value; }
        }
        #endregion

        #region Constructor / Destructor
        public MyControl()
        {
            InitializeComponent();

            ColName.ColumnDataType = typeof(string);
            ColCount.ColumnDataType = typeof(int);
            ColBinding.ColumnDataType = typeof(string);
            ColTimestamp.ColumnDataType = typeof(DateTime);

            m_listViewUtility = new ListViewUtility(CommandList);
            m_listViewSettings = new ListViewSettings(CommandList);
        }
        #endregion

        #region Mnemonic Processing
        // This is required since the Command Spy window is embedded in the
        // hosted VS environment. Keyboard shortcuts do not work correctly 
        // if this method is not overridden.
        protected override bool ProcessDialogChar(char charCode)
        {
            if (charCode != ' ' && ProcessMnemonic(charCode))
            {
                return true;
            }
            return base.ProcessDialogChar(charCode);
        }
        #endregion

        #region Layout
        public void RestoreLayout()
        {
            RegistryKey key = null;

            try
            {
                key = CommonUtility.GetPersistenceKey("CommandSpy");
                string columnInfo = (string)key.GetValue("ColumnSettings");
                m_listViewSettings.DeserializeColumnData(columnInfo);

                SELogging.Write("Successfully restored the layout", SELoggingPriority.Debug);
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        public void SaveLayout()
        {
            RegistryKey key = null;

            try
            {
                key = CommonUtility.GetPersistenceKey("CommandSpy");

                string columnInfo = m_listViewSettings.SerializeColumnData();
                key.SetValue("ColumnSettings", columnInfo);

                SELogging.Write("Successfully saved the layout", SELoggingPriority.Debug);
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, ex);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }
        #endregion

        #region ListView Utility Methods
        public bool IsItemSelected
        {
            get
            {
                return CommandList.SelectedItems.Count == 1;
            }
        }

        public void UpdateCommandEntry(EnvDTE.Command command)
        {
            if (command == null || command.Name == null || command.Name.Trim() == "")
            {
                return;
            }

            ListViewItem lvi = GetCommandEntry(command);
            if (lvi != null)
            {
                int commandCount = Convert.ToInt32(lvi.SubItems[1].Text);
                commandCount++;

                lvi.SubItems[1].Text = commandCount.ToString();
                lvi.SubItems[3].Text = DateTime.Now.ToLongTimeString();
                
                UpdateCommandIcon(lvi);

                m_listViewUtility.SortListView();
            }
        }

        private ListViewItem GetCommandEntry(EnvDTE.Command command)
        {
            ListViewItem lvi = null;

            // Find the associated entry
            foreach (ListViewItem item in CommandList.Items)
            {
                if (item.Tag is CommandID)
                {
                    CommandID existingCmdID = (CommandID)item.Tag;

                    if (existingCmdID.Guid.Equals(new Guid(command.Guid)) &&
                       existingCmdID.ID == command.ID)
                    {
                        // It matches so we'll update the timestamp and count later
                        lvi = item;
                        break;
                    }
                }
            }

            if (lvi == null)
            {
                // This is new so we will get default information for it and fill
                // in the fields
                lvi = CreateCommandEntry(command);
                UpdateCommandBindings(lvi, command);
            }

            return lvi;
        }

        private ListViewItem CreateCommandEntry(EnvDTE.Command command)
        {
            ListViewItem lvi = new ListViewItem();
            lvi.Text = command.Name;
            lvi.SubItems.Add("0");
            lvi.SubItems.Add("");
            lvi.SubItems.Add(DateTime.Now.ToLongTimeString());
            lvi.Tag = new CommandID(new Guid(command.Guid), command.ID );
            CommandList.Items.Add(lvi);

            return lvi;
        }

        private void UpdateCommandBindings(ListViewItem lvi, EnvDTE.Command command)
        {
            string bindings = "";

            if (command.Bindings != null && command.Bindings is object[])
            {
                object[] bindingArray = (object[]) command.Bindings;
                if (bindingArray.Length > 0)
                {
                    foreach (object obj in bindingArray)
                    {
                        if (bindings.Length > 0)
                        {
                            // Handle multiple bindings
                            bindings += ", ";
                        }

                        bindings += obj.ToString();
                    }
                }

            }

            lvi.SubItems[2].Text = bindings;
        }

        private void UpdateCommandIcon(ListViewItem lvi)
        {
            if (lvi.SubItems[2].Text.Trim() == "")
            {
                // There are no bindings
                string commandCount = lvi.SubItems[1].Text;
                int numCount = Convert.ToInt32(commandCount);

                if (numCount < MAX_USED_AND_UNBOUND_COUNT)
                {
                    lvi.ImageIndex = (int)ALERT_LEVEL.Warning;
                }
                else 
                {
                    lvi.ImageIndex = (int)ALERT_LEVEL.Critical;
                }
            }
            else
            {
                lvi.ImageIndex = (int)ALERT_LEVEL.OK;
            }
        }
        #endregion

        #region Control Events
        private void CommandList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (RefreshToolbarEvent != null)
            {
                RefreshToolbarEvent();
            }
        }

        private void CommandList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (m_listViewUtility.SortColumnIndex == e.Column)
            {
                // Flip the sort order
                m_listViewUtility.Ascending = !m_listViewUtility.Ascending;
            }
            else
            {
                // A new column is being sorted by
                m_listViewUtility.SortColumnIndex = e.Column;
            }

            m_listViewUtility.SortListView();
        }

        public void UpdateListItems()
        {
            DTE dte = (DTE)GetService(typeof(DTE));

            if (dte != null)
            {
                // Update each item
                foreach (ListViewItem item in CommandList.Items)
                {
                    CommandID cmdID = (CommandID) item.Tag;
                    string guid = cmdID.Guid.ToString("B");

                    EnvDTE.Command command = dte.Commands.Item(guid, cmdID.ID);
                    UpdateCommandBindings(item, command);
                    UpdateCommandIcon(item);
                }
            }
        }
        #endregion

        #region Command Execution
        private void CommandList_DoubleClick(object sender, EventArgs e)
        {
            ExecuteSelectedCommand();
        }

        public void ExecuteSelectedCommand()
        {
            string commandName = "";

            if (!IsItemSelected)
            {
                string msg = "Only one item may be selected.";
                MessageBox.Show(this, msg, "Command Spy", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            try
            {
                ListViewItem lvi = CommandList.SelectedItems[0];
                commandName = lvi.Text;

                DTE dte = (DTE)GetService(typeof(DTE));
                if (dte != null)
                {
                    dte.ExecuteCommand(commandName, "");
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, ex);

                string msg = commandName + " could not be executed : " + ex.Message;
                MessageBox.Show(this, msg, "Command Spy", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Session Utiltiies
        public void SaveSessionData()
        {
            List<CommandListItemInfo> objectList = new List<CommandListItemInfo>();
            
            foreach (ListViewItem item in CommandList.Items)
            {
                CommandListItemInfo commandInfo = new CommandListItemInfo();
                commandInfo.CommandName = item.Text;
                commandInfo.CallCount = item.SubItems[1].Text;
                commandInfo.Bindings = item.SubItems[2].Text;
                commandInfo.Timestamp = item.SubItems[3].Text;

                CommandID cmdID = (CommandID) item.Tag;
                commandInfo.CommandGuid = cmdID.Guid.ToString("B");
                commandInfo.CommandID = cmdID.ID;

                objectList.Add(commandInfo);
            }

            XMLSerialization<List<CommandListItemInfo>> xmlSerializer = new XMLSerialization<List<CommandListItemInfo>>();
            xmlSerializer.SaveObject(objectList, "CommandListInfo.xml");
        }

        public void LoadSessionData()
        {
            CommandList.Items.Clear();

            XMLSerialization<List<CommandListItemInfo>> deserializer = new XMLSerialization<List<CommandListItemInfo>>();
            List<CommandListItemInfo> commandList = deserializer.LoadObject("CommandListInfo.xml");

            foreach (CommandListItemInfo commandInfo in commandList)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Text = commandInfo.CommandName;
                lvi.SubItems.Add(commandInfo.CallCount);
                lvi.SubItems.Add(commandInfo.Bindings);
                lvi.SubItems.Add(commandInfo.Timestamp);

                Guid guid = new Guid(commandInfo.CommandGuid);
                CommandID cmdID = new CommandID(guid, commandInfo.CommandID);
                lvi.Tag = cmdID;

                UpdateCommandIcon(lvi);

                CommandList.Items.Add(lvi);
            }
        }

        public void ClearSessionData()
        {
            CommandList.Items.Clear();
        }

        public void ReportSessionKeyBindings()
        {
            string tempFile = "";
            StreamWriter sw = null;
            DTE dte = null;
            dte = (DTE)GetService(typeof(DTE));

            try
            {
                tempFile = Path.Combine(Path.GetTempPath(), "KeyBindings.txt");
                if (File.Exists(tempFile) == true)
                {
                    File.Delete(tempFile);
                }

                sw = new StreamWriter(tempFile, false);

                // Add all of the commands and their key bindings
                foreach (ListViewItem lvi in CommandList.Items)
                {
                    sw.WriteLine(lvi.Text);

                    CommandID cmdID = (CommandID)lvi.Tag;
                    string guid = cmdID.Guid.ToString("B");

                    EnvDTE.Command command = dte.Commands.Item(guid, cmdID.ID);
                    bool commandHasBinding = false;

                    if (command.Bindings != null && command.Bindings is object[])
                    {
                        object[] bindingArray = (object[])command.Bindings;
                        if (bindingArray.Length > 0)
                        {
                            commandHasBinding = true;

                            foreach (object obj in bindingArray)
                            {
                                sw.WriteLine("\t" + obj.ToString());
                            }
                        }
                    }

                    if (commandHasBinding == false)
                    {
                        // No key binding
                        sw.WriteLine("\t[unbound]");
                    }

                    sw.WriteLine("");
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, ex);

                string msg = "Unable to report command bindings : " + ex.Message;
                MessageBox.Show(this, msg, "Command Spy", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }

            if (dte != null)
            {
                dte.ItemOperations.OpenFile(tempFile, "");
            }
        }
        #endregion

        #region Misc
        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView CommandList;
        private TypedColumnHeader ColCount;
        private TypedColumnHeader ColName;
        private TypedColumnHeader ColBinding;
        private TypedColumnHeader ColTimestamp;
        private System.Windows.Forms.ImageList ListImages;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        /// <summary>
        /// Required method for Designer support. Do not edit using the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MyControl));
            this.CommandList = new System.Windows.Forms.ListView();
            this.ColName = new TypedColumnHeader();
            this.ColCount = new TypedColumnHeader();
            this.ColBinding = new TypedColumnHeader();
            this.ColTimestamp = new TypedColumnHeader();
            this.ListImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // CommandList
            // 
            this.CommandList.AllowColumnReorder = true;
            this.CommandList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColName,
            this.ColCount,
            this.ColBinding,
            this.ColTimestamp});
            this.CommandList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CommandList.FullRowSelect = true;
            this.CommandList.GridLines = true;
            this.CommandList.HideSelection = false;
            this.CommandList.LabelWrap = false;
            this.CommandList.Location = new System.Drawing.Point(0, 0);
            this.CommandList.MultiSelect = false;
            this.CommandList.Name = "CommandList";
            this.CommandList.ShowItemToolTips = true;
            this.CommandList.Size = new System.Drawing.Size(302, 377);
            this.CommandList.SmallImageList = this.ListImages;
            this.CommandList.TabIndex = 1;
            this.CommandList.UseCompatibleStateImageBehavior = false;
            this.CommandList.View = System.Windows.Forms.View.Details;
            this.CommandList.DoubleClick += new System.EventHandler(this.CommandList_DoubleClick);
            this.CommandList.SelectedIndexChanged += new System.EventHandler(this.CommandList_SelectedIndexChanged);
            this.CommandList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.CommandList_ColumnClick);
            // 
            // ColName
            // 
            this.ColName.ColumnDataType = typeof(string);
            this.ColName.Text = "Command Name";
            this.ColName.Width = 132;
            // 
            // ColCount
            // 
            this.ColCount.ColumnDataType = typeof(int);
            this.ColCount.Text = "Count";
            // 
            // ColBinding
            // 
            this.ColBinding.ColumnDataType = typeof(string);
            this.ColBinding.Text = "Key Binding";
            this.ColBinding.Width = 97;
            // 
            // ColTimestamp
            // 
            this.ColTimestamp.ColumnDataType = typeof(System.DateTime);
            this.ColTimestamp.Text = "Timestamp";
            // 
            // ListImages
            // 
            this.ListImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ListImages.ImageStream")));
            this.ListImages.TransparentColor = System.Drawing.Color.Fuchsia;
            this.ListImages.Images.SetKeyName(0, "OK_sm.bmp");
            this.ListImages.Images.SetKeyName(1, "Alert_sm.bmp");
            this.ListImages.Images.SetKeyName(2, "Warning_sm.bmp");
            this.ListImages.Images.SetKeyName(3, "Serious_sm.bmp");
            this.ListImages.Images.SetKeyName(4, "Critical_sm.bmp");
            // 
            // MyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Controls.Add(this.CommandList);
            this.Name = "MyControl";
            this.Size = new System.Drawing.Size(302, 377);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
        #endregion
    }
}
