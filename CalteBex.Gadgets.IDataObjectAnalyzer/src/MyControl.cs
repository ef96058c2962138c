using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using System.Collections;
using EnvDTE;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
    public partial class MyControl : UserControl
    {
        /// <summary>
        /// Raised after the selection changes so the host can update its toolbar state.
        /// </summary>
        public delegate void RefreshToolbarDelegate();
        public event RefreshToolbarDelegate OnRefreshToolbar;
        private ClipboardHandler m_clipboardHandler;
        private IDataObject m_activeDataObject;
        private bool m_listenForClipboardEvents = true;

        public MyControl()
        {
            InitializeComponent(); //!!!VERY IMPORTANT
            
            // Reading Handle forces the window handle to exist here, after InitializeComponent, so
            // the handler is bound to this control's window before any messages arrive.
            m_clipboardHandler = new ClipboardHandler( this.Handle );
            m_clipboardHandler.ClipboardChanged += new EventHandler( OnClipboardChanged );
        }

        /// <summary>
        /// The handler is disposed before the base class destroys the window, so listening stops
        /// while the handle is still valid.
        /// </summary>
        protected override void DestroyHandle( )
        {
            // Stop listening for event notifications
            m_clipboardHandler.Dispose();

            // Continue the standard dispose procedure.
            base.DestroyHandle();
        }

        protected override void WndProc( ref Message m )
        {
            // Forward all messages to the clipboard event forwarder
            if( m_clipboardHandler != null )
            {
                // The handler sees every message first, and the message still reaches the base
                // class afterwards.
                m_clipboardHandler.HandleWindowsMessage( ref m );
            }
            base.WndProc ( ref m );
        }

        private void OnClipboardChanged( object sender, EventArgs e )
        {
            // When off, clipboard changes are ignored and the list keeps the last rendered object.
            // Drag and drop still renders.
            if (m_listenForClipboardEvents)
            {
                // Retrieve the new data and display it
                RenderFormats(Clipboard.GetDataObject());
            }
        }

        /// <summary>
        /// Becomes true once any non-null object has been rendered, even if none of its formats
        /// could be listed. Nothing resets it.
        /// </summary>
        public bool DataObjectLoaded
        {
            get
            {
                return (m_activeDataObject != null);
            }
        }

        public bool ListenForClipboardEvents
        {
            get
            {
                return m_listenForClipboardEvents;
            }
            set
            {
                m_listenForClipboardEvents = value;
            }
        }

        private void ListDetails_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This event also fires on deselection with nothing selected. The text box then keeps
            // showing the last value.
            if(ListDetails.SelectedItems.Count == 0) return;

            // Display the selected format in the text box
            ListViewItem item = ListDetails.SelectedItems[0];
            object data = item.Tag;
            TextValue.Text = GetDataString(data);

            // Notify the control host of changes in the state
            if (OnRefreshToolbar != null)
                 OnRefreshToolbar();
        }

        private void ListDetails_DoubleClick(object sender , EventArgs e)
        {
            OpenSelectedItemDataInEditor();
        }

        private void ListDetails_DragEnter(object sender, DragEventArgs e)
        {
            // Any drag is accepted so its data can be inspected. The drop only reads the data.
            e.Effect = DragDropEffects.All;
        }

        private void ListDetails_DragDrop(object sender, DragEventArgs e)
        {
            // Render the data object
            RenderFormats(e.Data);
        }

        private void ListDetails_MouseUp(object sender, MouseEventArgs e)
        {
            if (ListDetails.SelectedItems.Count == 0) return;

            // Display the context menu if the user right-clicked
            if (e.Button == MouseButtons.Right)
            {
                CommandID menuID = new CommandID(GuidList.guidIDataObjectAnalyzerTWCmdSet, (int)PkgCmdIDList.mnidIDataObjectAnalyzerContextMenu);
                IMenuCommandService mcs = (IMenuCommandService)GetService(typeof(IMenuCommandService));
                // Only OleMenuCommandService can show a context menu. With any other service,
                // right-click does nothing.
                if ((mcs != null) && (mcs is OleMenuCommandService))
                {
                    OleMenuCommandService oleMcs = (OleMenuCommandService)mcs;
                    // Failures while showing the menu are swallowed so a right-click never throws.
                    try
                    {
                        // ListDetails fills Panel1, which sits at this control's origin. That is
                        // why list-relative mouse coordinates convert correctly through this
                        // control. Moving the list would offset the menu.
                        Point pt = this.PointToScreen(e.Location);
                        oleMcs.ShowContextMenu(menuID, pt.X, pt.Y);
                    }
                    catch { }
                }
            }
        }

        private void TextValue_DragDrop(object sender, DragEventArgs e)
        {
            // Render the data object
            RenderFormats(e.Data);
        }

        private void TextValue_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.All;
        }

        private void RenderFormats(IDataObject data)
        {
            // A null object leaves both the list and the active data object unchanged.
            if (data == null) return;

            // Clear any prior
            ListDetails.Items.Clear();

            // Fill in the new formats
            string[] formats = data.GetFormats(true);
            // Passing true also lists formats the data can be converted to, so the same data may
            // appear under several names.
            foreach (string format in formats)
            {
                // PInvoke.com claims that doingthis causes the app to crash for certain data formats
                // http://www.pinvoke.net/default.aspx/Interfaces.IDataObject.GetData#
                if (String.Compare(format, "EnhancedMetafile", true) == 0) continue;

                // For some reason the "Embed Source" format that ATL and CF use is
                // causing an IOException when we try to retrieve it, so we exclude it.
                if (string.Compare(format, "Embed Source", true) == 0) continue;

                // Be careful as we're dealing directly with the system clipboard
                // so we can't tell what the user put there
                try
                {
                    // Any exception drops only this format and the loop goes on. This includes a
                    // null result from GetData, which makes the GetType call below throw. So every
                    // listed item has a non-null Tag.
                    string formatType = "";
                    string formatSize = "";
                    string toolTip = "";

                    // Add this format to the list
                    ListViewItem item = new ListViewItem(format);

                    // Get this data object
                    object comData = data.GetData(format);
    
                    // Record the format type
                    formatType = comData.GetType().Name;
                    item.SubItems.Add(formatType);
                    toolTip = format + " : " + formatType;

                    // Record the format size
                    if (comData is MemoryStream || comData is byte[]) // System.Array is base class for all arrays
                    {
                        byte[] byteArray = null;
                        if (comData is MemoryStream)
                        {
                            MemoryStream ms = (MemoryStream)comData;
                            // ToArray copies the whole buffer whatever the stream's Position is.
                            byteArray = ms.ToArray();
                        }
                        else
                        {
                            byteArray = (byte[])comData;
                        }
                        int formatLen = byteArray.Length;
                        formatSize = formatLen.ToString();
                    }
                    else if (comData is string[]) //Array of strings
                    {
                        string[] comArray = (string[])comData;
                        int formatLen = comArray.Length;
                        formatSize = formatLen.ToString();
                    }
                    else if (comData is string)
                    {
                        string s = (string)comData;
                        formatSize = s.Length.ToString();
                    }

                    if (formatSize != "")
                        toolTip = toolTip + " (len=" + formatSize + ")";

                    item.SubItems.Add(formatSize);
                    // The save, view and handler-generation paths all read the raw object from
                    // Tag.
                    item.Tag = comData; //Store the raw data in the TAG
                    item.ToolTipText = toolTip;

                    // Add this item to the list control
                    ListDetails.Items.Add(item);
                }
                catch { }
            }

            // Select the first item in the list
            if (ListDetails.Items.Count > 0)
            {
                // Selecting the first item raises SelectedIndexChanged, which fills the text box
                // and the toolbar refresh. This runs before m_activeDataObject is assigned below,
                // so those handlers still see the previous DataObjectLoaded value. With no items,
                // the text box keeps its old text.
                ListDetails.Items[0].Selected = true;
            }

            // Retain the data object
            m_activeDataObject = data;
        }

        private string GetTemplate(string filename)
        {
            Stream fs = null;
            StreamReader reader = null;
            string contents = "";

            try
            {
                // Modify the filename so that it can find the embedded resource
                Assembly a = Assembly.GetAssembly(this.GetType());
                filename = "CalteBex.Gadgets.IDataObjectAnalyzer.HandlerTemplates." + filename;
                // A missing resource leaves fs null, and the StreamReader constructor then throws.
                // The exception goes to the caller after the finally block runs.
                fs = a.GetManifestResourceStream(filename);
                reader = new StreamReader(fs);
                contents = reader.ReadToEnd();
            }
            finally
            {
                // Closing the reader also closes the stream, so the second Close has no further
                // effect.
                if (reader != null)
                    reader.Close();
                if (fs != null)
                    fs.Close();
            }

            return contents;
        }

        /// <summary>
        /// MultiSelect is off, so the count is 0 or 1. Failures are reported in a message box and
        /// give false.
        /// </summary>
        public bool SaveSelectedItemDataFormat(string filename)
        {
            bool saved = false;

            // Make sure something is selected in the list
            if (ListDetails.SelectedItems.Count != 1)
            {
                string message = "You must select an item from the list first";
                MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Write out the file
            try
            {
                ListViewItem item = ListDetails.SelectedItems[0];
                object data = item.Tag; // this is the raw data

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                if (data is MemoryStream || data is byte[]) // System.Array is base class for all arrays
                {
                    byte[] byteArray = null;
                    if (data is MemoryStream)
                    {
                        MemoryStream ms = (MemoryStream)data;
                        byteArray = ms.ToArray();
                    }
                    else
                    {
                        byteArray = (byte[])data;
                    }

                    FileUtility.WriteFileFromBuffer(filename, byteArray);
                }
                else
                {
                    // Formats that are not binary save the text box contents, not the object.
                    // Since TextValue is editable, any edits the user typed there are saved too.
                    FileUtility.WriteFileString(filename, TextValue.Text);
                }

                saved = true;
            }
            catch (Exception e)
            {
                string message = "Unable to save data : " + e.Message;
                MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return saved;
        }

        /// <summary>
        /// Returns the saved path, or "" when there is no selection, the dialog is cancelled or the
        /// save fails.
        /// </summary>
        public string SaveSelectedItemDataFormat()
        {
            // Make sure something is selected in the list
            if (ListDetails.SelectedItems.Count != 1)
            {
                string message = "You must select an item from the list first";
                MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }

            // Get the item under the cursor and consturct a file name
            ListViewItem item = ListDetails.SelectedItems[0];
            string formatName = item.Text;
            string safeFormatName = CreateSafeFormatName(formatName);
            // For example, "Rich Text Format" gives "Rich_Text_Format data.dat".
            string filename = safeFormatName + " data.dat";

            // Ask the user to pick a filename
            string fileToSave = "";
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            // With AddExtension off, DefaultExt is never appended and the name is kept as typed.
            saveFileDlg.AddExtension = false;
            saveFileDlg.CheckPathExists = true;
            saveFileDlg.DefaultExt = "data";
            saveFileDlg.OverwritePrompt = true;
            saveFileDlg.RestoreDirectory = false;
            saveFileDlg.FileName = filename;
            saveFileDlg.Title = "Save Data";
            DialogResult result = saveFileDlg.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                // Save the data
                bool saved = SaveSelectedItemDataFormat(saveFileDlg.FileName);
                if (saved)
                {
                    fileToSave = saveFileDlg.FileName;
                }
            }

            return fileToSave;
        }

        /// <summary>
        /// data is never null here, because RenderFormats skips formats whose data is null. Value
        /// types show only their ToString line.
        /// </summary>
        private string GetDataString(object data)
        {
            // get a string representation of the data 
            string strData = "";

            if (data is MemoryStream || data is byte[]) // System.Array is base class for all arrays
            {
                byte[] byteArray = null;
                if (data is MemoryStream)
                {
                    MemoryStream ms = (MemoryStream)data;
                    byteArray = ms.ToArray();
                }
                else
                {
                    byteArray = (byte[])data;
                }

                strData = GetBinaryDataString(byteArray);
            }
            else if (data is string[])
            {
                string[] strArray = (string[])data;

                for (int i = 0; i < strArray.Length; i++)
                {
                    strData = strData + strArray[i] + "\r\n";
                }
            }
            else if (data is string)
            {
                strData = (string)data;
            }
            else
            {
                strData = data.ToString() + "\r\n";

                Type dataType = data.GetType();
                if (!dataType.IsValueType)
                {
                    //use reflection to pull out all of the property values and append them to the string
                    PropertyInfo[] properties = dataType.GetProperties();
                    foreach (PropertyInfo property in properties)
                    {
                        string propertyStr = property.Name + ": ";
                        try
                        {
                            object propertyValue = property.GetValue(data, null);
                            if (propertyValue != null)
                                propertyStr = propertyStr + propertyValue.ToString();
                            else
                                propertyStr = propertyStr + "(null)";
                        }
                        catch
                        {
                            propertyStr = propertyStr + "(error getting value)";
                        }

                        strData = strData + propertyStr + "\r\n";
                    }
                }
            }

            return strData;
        }

        /// <summary>
        /// Writes to a fixed temp name per format, replacing any earlier copy. For example, "HTML
        /// Format" gives "IDataObject HTML_Format.data" in the temp folder. The file is saved even
        /// when DTE is unavailable, but it is only opened when DTE exists.
        /// </summary>
        public void OpenSelectedItemDataInEditor()
        {
            string filename = "";
            DTE dte = null;

            // Make sure something is selected in the list
            if (ListDetails.SelectedItems.Count == 0) return;

            // Get the DTE so that we can insert text into the editor
            dte = (DTE)GetService(typeof(DTE));

            // Get the item under the cursor and consturct a file name
            ListViewItem item = ListDetails.SelectedItems[0];
            string formatName = item.Text;
            string safeFormatName = CreateSafeFormatName(formatName);
            filename = "IDataObject " + safeFormatName + ".data";
            filename = Path.Combine(Path.GetTempPath(), filename);

            // Save the data
            bool saved = SaveSelectedItemDataFormat(filename);

            // Open the file in the editor
            if (dte != null)
            {
                if (saved)
                    dte.ItemOperations.OpenFile(filename, "");
            }
        }

        /// <summary>
        /// Inserts at the end of the first class in the active document. Without an active text
        /// document in C#, VB or C++, the handler goes into a new C# file instead.
        /// </summary>
        public void GenerateSelectedItemHandler()
        {
            // Make sure something is selected in the list
            if (ListDetails.SelectedItems.Count == 0)
            {
                string message = "You must select an item from the list first";
                MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Get the item under the cursor and consturct a file name
            ListViewItem item = ListDetails.SelectedItems[0];
            string formatName = item.Text;
            string safeFormatName = CreateSafeFormatName(formatName);
            object data = item.Tag;

            // Get the DTE so that we can insert text into the editor
            DTE dte = (DTE)GetService(typeof(DTE));

            // Get the current editor window
            TextDocument td;
            FileCodeModel codeModel;
            string language = "";
            try
            {
                td = (TextDocument)dte.ActiveDocument.Object("");
                codeModel = td.Parent.ProjectItem.FileCodeModel;

                // Check that we're really in a code document
                language = GetLanguageSpecificID(codeModel);
                if (language == "")
                {
                    td = null;
                    codeModel = null;
                }
            }
            catch (Exception)
            {
                td = null;
                codeModel = null;
            }

            if (td == null)
            {
                GenerateHandlerInNewDoc(dte);
                return;
            }

            // Get the language-specific template for the data handler
            try
            {
                // Get a reference to the first class
                ArrayList classes = new ArrayList();
                // Each element is added before its members are searched, so an outer class comes
                // before its nested classes. With no class in the file, nothing is inserted and no
                // message is shown.
                RecursivelyExtractElementsByType(codeModel.CodeElements, vsCMElement.vsCMElementClass, classes);

                if (classes.Count > 0)
                {
                    CodeClass firstClass = (CodeClass)classes[0];
                    // ep stays at the end of the class body, where the code is inserted. ep1 sits
                    // one line above it, so it remains before the inserted text. After insertion
                    // the body end is read again, and SmartFormat then covers the new code.
                    TextPoint tp = firstClass.GetEndPoint(vsCMPart.vsCMPartBody);

                    EditPoint ep = tp.CreateEditPoint();
                    EditPoint ep1 = tp.CreateEditPoint();
                    ep1.LineUp(1);

                    // Which template to use
                    string template = "";
                    // Only MemoryStream data has its own template. byte[] and every other type use
                    // the DataHandler template.
                    if (data is MemoryStream)
                        template = GetTemplate("MemoryStreamHandler" + language + ".txt");
                    else
                        template = GetTemplate("DataHandler" + language + ".txt");

                    if (template == "")
                    {
                        string message = "Error retrieving the code template";
                        MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Some languages use alternative syntax for their data types
                    string dataTypeName = GetLanguageSpecificDataType(codeModel, data);

                    // Swap out the placeholders in the template
                    template = template.Replace("%FORMATNAME%", formatName);
                    template = template.Replace("%SAFEFORMATNAME%", safeFormatName);
                    template = template.Replace("%DATATYPE%", dataTypeName);

                    // Insert the code
                    ep.Insert(template);

                    // Position the cursor
                    TextPoint tp2 = firstClass.GetEndPoint(vsCMPart.vsCMPartBody);
                    ep1.SmartFormat(tp2);
                    ep1.TryToShow(vsPaneShowHow.vsPaneShowTop, null);
                }
            }
            catch (Exception ex)
            {
                string message = "Error generating the '" + formatName + "' handler : " + ex.Message;
                MessageBox.Show(this, message, "IDataObject Analyzer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void GenerateHandlerInNewDoc(DTE dte)
        {
            // Get the selected item so we know what data we're looking at
            ListViewItem item = ListDetails.SelectedItems[0];
            string formatName = item.Text;
            string safeFormatName = CreateSafeFormatName(formatName);
            object data = item.Tag;

            // Create a temporary file
            Window newDoc = dte.ItemOperations.NewFile("General\\Visual C# Class", "TempDataHandler.cs", EnvDTE.Constants.vsViewKindCode);
            newDoc.Activate();

            // Get a reference to the active document text buffer
            IVsTextView textView = null;
            IVsTextLines doc = null;
            IVsTextManager textMgr = Package.GetGlobalService(typeof(SVsTextManager)) as IVsTextManager;
            if (textMgr == null) return;
            // The first argument requires the view to have focus, which is why the new document is
            // activated just before this call.
            int hr = textMgr.GetActiveView(1, null, out textView);
            if (hr != VSConstants.S_OK) return;
            hr = textView.GetBuffer(out doc);
            if (hr != VSConstants.S_OK) return;

            // Select the entire contents of the doc
            int lineCount;
            doc.GetLineCount(out lineCount);
            int startLine = 0;
            int endLine = lineCount - 1;
            int endPosition = 0;
            int endLineIndex;
            doc.GetLastLineIndex(out endLine, out endLineIndex);
            // endPosition is the length of the last line, so the span runs to the end of the
            // document. A one-line document has last index 0 and is left alone by the check below.
            doc.GetLengthOfLine(endLine, out endPosition);

            // Insert the data handler
            if (endLine > 0)
            {
                // Get the data handler string
                string template = "";

                // Somehow we know that new files are always of type "cs"
                string language = "CS";

                // Which template to use
                if (data is MemoryStream)
                    template = GetTemplate("MemoryStreamHandler" + language + ".txt");
                else
                    template = GetTemplate("DataHandler" + language + ".txt");

                // We don't know anything about the language, so we can only hope this type is right
                string dataTypeName = data.GetType().Name;

                // Swap out the placeholders in the template
                template = template.Replace("%FORMATNAME%", formatName);
                template = template.Replace("%SAFEFORMATNAME%", safeFormatName);
                template = template.Replace("%DATATYPE%", dataTypeName);

                // Replace the contents of the doc with the handler
                TextSpan[] spans = new TextSpan[1];
                // ReplaceLines takes a pointer and a length in characters. template.Length counts
                // chars, which matches the Unicode buffer this call produces on NT-family Windows.
                IntPtr ptrText = Marshal.StringToHGlobalAuto(template);
                doc.ReplaceLines(startLine, 0, endLine, endPosition, ptrText, template.Length, spans);
                Marshal.FreeHGlobal(ptrText);
            }
        }

        /// <summary>
        /// Returns "" for any other language. Callers treat "" as "not a code document" and
        /// otherwise use the result as a template suffix. For example, C# gives "CS", which selects
        /// "DataHandlerCS.txt".
        /// </summary>
        public static string GetLanguageSpecificID(FileCodeModel codeModel)
        {
            string language = "";

            // Some languages use altnerative syntax for their data types
            if (codeModel.Language == CodeModelLanguageConstants.vsCMLanguageCSharp)
            {
                language = "CS";
            }
            else if (codeModel.Language == CodeModelLanguageConstants.vsCMLanguageVB)
            {
                language = "VB";
            }
            else if ((codeModel.Language == CodeModelLanguageConstants.vsCMLanguageMC) || // added for Managed C++
                (codeModel.Language == CodeModelLanguageConstants.vsCMLanguageVC))   // added for C++
            {
                language = "CPP";
            }

            return language;
        }

        /// <summary>
        /// Type.Name carries no namespace. Under C++, "MemoryStream" becomes "MemoryStream^" and
        /// the value type "Int32" stays the same. Under VB, "Byte[]" becomes "Byte()".
        /// </summary>
        private string GetLanguageSpecificDataType(FileCodeModel codeModel, object data)
        {
            // Get the data type name
            string dataTypeName = data.GetType().Name;

            // Some languages use alternative syntax for their data types
            if (codeModel.Language == CodeModelLanguageConstants.vsCMLanguageVB)
            {
                dataTypeName = dataTypeName.Replace("[]", "()");
            }
            else if ((codeModel.Language == CodeModelLanguageConstants.vsCMLanguageMC) || // added for Managed C++
                     (codeModel.Language == CodeModelLanguageConstants.vsCMLanguageVC))   // added for C++
            {
                // Convert to correct syntax for pointers, 
                // e.g. System.String => System::String^
                // Simple types stay the same e.g. System.Double remains the same.
                // The forms "managed PTR", "handle PTR" ("PTR can be omitted) and 
                // "interior PTR" are UNDOCUMENTED.
                //
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dv_vccore/html/f45bc35f-7b60-4622-9dbd-296c0f2f34e0.asp
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/vclang/html/_pluslang_Managed_Type_References.asp

                // Bang char at the end all pointer types, and of an array's element when it is one
                dataTypeName = dataTypeName.Replace(".", "::");
                Type elementType = data.GetType().IsArray ? data.GetType().GetElementType() : data.GetType();
                if (elementType.IsValueType == false)
                {
                    dataTypeName = dataTypeName.Insert(elementType.Name.Length, "^");
                }

                // Convert arrays to proper syntax
                // e.g. System.Char[] => array<System.Char>^
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/vclang/html/_pluslang_managed_arrays.asp
                if (dataTypeName.Contains("[]"))
                {
                    dataTypeName = "array<" + dataTypeName.Replace("[]", "") + ">^";
                }
            }

            return dataTypeName;
        }

        /// <summary>
        /// Searches namespaces and code types, but not the bodies of members.
        /// </summary>
        private static void RecursivelyExtractElementsByType(CodeElements elements, vsCMElement elementType, ArrayList output)
        {
            foreach (CodeElement element in elements)
            {
                if (element.Kind == elementType)
                    output.Add(element);

                if (element.Kind == vsCMElement.vsCMElementNamespace)
                {
                    CodeNamespace ns = element as CodeNamespace;
                    RecursivelyExtractElementsByType(ns.Members, elementType, output);
                }
                else if (element.IsCodeType)
                {
                    CodeType ct = element as CodeType;
                    RecursivelyExtractElementsByType(ct.Members, elementType, output);
                }
            }
        }

        #region Convert Data To Readable Form
        private string GetBinaryDataString(byte[] data)
        {
            StringBuilder sbBytes   = new StringBuilder();
            StringBuilder sbChars   = new StringBuilder();
            StringBuilder result    = new StringBuilder(data.Length * 3);

            char[] c = new char[1];
            string spaces = "";

            // Read the file from beginning to end, 16 bytes at a time,
            // so the file can be any size
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                sbBytes.Length = 0;    // 16 bytes at a time
                sbChars.Length = 0;

                // The offset is eight hex digits in lower case, so 32 gives "00000020".
                string sOffset = offset.ToString("X8");
                sOffset = sOffset.ToLower() + "   ";
                sbBytes.Append(sOffset);

                // Write out 16 bytes (two columns - in hex, in ANSI)
                for (int column = 0; column < 16; column++)
                {
                    // This stops the last, partial row at the end of the data.
                    if ((offset + column) > (data.Length - 1))
                    {
                        break;
                    }

                    // Get the next byte, and put it in the StringBuilder objects
                    c[0] = (char)data[offset + column];
                    sbBytes.AppendFormat("{0,0:X2} ", (int)c[0]);
                    // Only bytes 32 to 127 show as themselves in the character column. Every other
                    // byte shows as '.'.
                    if (c[0] < 32 || c[0] > 127) c[0] = '.';
                    sbChars.Append(c);
                }

                // Lastly, add a carriage return and linefeed
                sbChars.Append("\r\n");

                // Each row holds 11 chars of offset and gap plus 3 per byte, so a full row is 59
                // wide and gets 3 spaces. A 5-byte last row is 26 wide and gets 36. Either way the
                // character column starts at position 62.
                spaces = new string(' ', (62 - sbBytes.Length));
                sbBytes.Append(spaces);
                sbBytes.Append(sbChars.ToString());
                result.Append(sbBytes);
            }

            return result.ToString();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Each character outside A-Z, a-z and 0-9 becomes one underscore, so "HTML Format" gives
        /// "HTML_Format". Names can collide: "A B" and "A-B" both give "A_B".
        /// </summary>
        private string CreateSafeFormatName(string formatName)
        {
            return Regex.Replace(formatName, "[^A-Za-z0-9]", "_");
        }
        #endregion
    }
}
