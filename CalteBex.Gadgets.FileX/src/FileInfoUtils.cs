using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace CalteBex.Gadgets.FileX
{
    class FileInfoUtils
    {
        private static ImageList m_SmallFileIcons;
        private static ImageList m_LargeFileIcons;

        // name of a file type to friendly name of a file type (file extension)
        private static StringDictionary m_extTypeNames;

        public static ListViewItem CreateListItemForFile(FileInfo fi)
        {
            // Column order is name, type, size, modified; the list view columns must match this
            // order.
            string[] subItems = new string[4];
            // set the name of the file
            subItems[0] = fi.Name;
            // set the file type
            subItems[1] = GetFriendlyFileTypeName(fi.Name);
            // set the file size
            subItems[2] = FileSizeString.FormatFileByteSize(fi.Length);
            // store the file modification time
            subItems[3] = fi.LastWriteTime.ToString("g");

            // The tooltip lists type, time and size, which differs from the column order.
            string toolTipText = String.Format("Type: {0}\nLast Modified: {1}\nSize: {2}",
                subItems[1], subItems[3], subItems[2]);

            ListViewItem item = new ListViewItem(subItems);
            item.ToolTipText = toolTipText;
            // The full path is kept in Tag so handlers can find the file from the item.
            item.Tag = fi.FullName;
            return item;
        }

        /// <summary>
        /// Returns a key identifying a file type for the given filename.
        /// This key is used by the SmallFileIcons and LargeFileIcons to
        /// identify the image corresponding to the key. If an image has
        /// not been created for the file type, this method attempts to
        /// create one.
        /// </summary>
        /// <param name="filePath">fully qualified filepath for the file whose type we need</param>
        /// <returns>key to the SmallFileIcons (and LargeFileIcons) image list</returns>
        public static string AssociatedIconKey(string filePath)
        {
            // "-none-" is the fallback key for empty input and for files whose icon could not be
            // loaded.
            if (filePath == null || filePath.Length < 1)
            {
                return "-none-";
            }

            // Icons are cached per extension, so all files sharing an extension show the first
            // icon loaded for it.
            string ext = Path.GetExtension(filePath);
            if (ext != null && ext.Length > 0)
            {
                if (SmallFileIcons.Images.ContainsKey(ext))
                {
                    return ext;
                }
                if (CacheIconForExtension(filePath, ext))
                {
                    return ext;
                }
            }

            return "-none-";
        }


        /// <summary>
        /// Cache the icon for the given 'extension', creating it from the
        /// file named by 'filename'.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="extension"></param>
        /// <returns>true if a new image was added to the image list, false on failure</returns>
        private static bool CacheIconForExtension(string filename, string extension)
        {
            Win32Interop.SHFILEINFO shlInfoSmall = new Win32Interop.SHFILEINFO(true);
            Win32Interop.SHFILEINFO shlInfoLarge = new Win32Interop.SHFILEINFO(true);

            int cbSize = Marshal.SizeOf(shlInfoSmall);
            Win32Interop.SHGFI flagsIconLarge =
                Win32Interop.SHGFI.Icon |
                Win32Interop.SHGFI.UseFileAttributes;
            Win32Interop.SHGFI flagsIconSmall =
                Win32Interop.SHGFI.Icon |
                Win32Interop.SHGFI.SmallIcon |
                Win32Interop.SHGFI.UseFileAttributes;

            int result1 = Win32Interop.SHGetFileInfo(
                filename, 256,
                out shlInfoSmall, (uint)cbSize, flagsIconSmall);
            int result2 = Win32Interop.SHGetFileInfo(
                filename, 256,
                out shlInfoLarge, (uint)cbSize, flagsIconLarge);

            // Both calls must succeed; if one fails, neither list gets an entry, leaving the small
            // and large lists in step.
            if (result1 == 1 && result2 == 1)
            {
                Icon smallIcon = Icon.FromHandle(shlInfoSmall.hIcon);
                Icon largeIcon = Icon.FromHandle(shlInfoLarge.hIcon);
                SmallFileIcons.Images.Add(extension, smallIcon);
                LargeFileIcons.Images.Add(extension, largeIcon);

                // The handles are destroyed only after both images are added, since
                // Icon.FromHandle does not take ownership.
                Win32Interop.DestroyIcon(shlInfoLarge.hIcon);
                Win32Interop.DestroyIcon(shlInfoSmall.hIcon);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a human-readable description of the type for a specific file type
        /// </summary>
        /// <param name="fileName">name of the file whose type is needed</param>
        /// <returns>friendly type name for the file's extension</returns>
        public static string GetFriendlyFileTypeName(string fileName)
        {
            if (fileName == null || fileName.Length < 1)
            {
                return "";
            }

            // Extensionless files and unregistered extensions get "File".
            string friendlyType = "File";

            string ext = Path.GetExtension(fileName);
            if (ext != null && ext.Length > 0)
            {
                // Only successful lookups are cached, so an unknown extension hits the registry
                // again on every call.
                if (ExtensionTypeNames.ContainsKey(ext))
                {
                    friendlyType = ExtensionTypeNames[ext];
                }
                else
                {
                    // Two-step lookup: the extension key's default value names a class key whose
                    // default value is the display text.
                    RegistryKey rkExt = Registry.ClassesRoot.OpenSubKey(ext);
                    if (rkExt != null)
                    {
                        // An empty name reads the key's default value.
                        object valx = rkExt.GetValue("");
                        if (valx != null)
                        {
                            string keyID = valx.ToString();
                            RegistryKey rkKeyID = Registry.ClassesRoot.OpenSubKey(keyID);
                            if (rkKeyID != null)
                            {
                                valx = rkKeyID.GetValue("");
                                if (valx != null)
                                {
                                    friendlyType = valx.ToString();
                                    ExtensionTypeNames[ext] = friendlyType;
                                }
                                rkKeyID.Close();
                            }
                        }
                        rkExt.Close();
                    }
                }
            }

            return friendlyType;
        }

        /// <summary>
        /// Returns a reference to the map of friendly-filetype names
        /// </summary>
        public static StringDictionary ExtensionTypeNames
        {
            get
            {
                if (m_extTypeNames == null)
                {
                    m_extTypeNames = new StringDictionary();
                }
                return m_extTypeNames;
            }
        }

        /// <summary>
        /// Returns a reference to the list of file icons (large)
        /// </summary>
        public static ImageList LargeFileIcons
        {
            get
            {
                if (m_LargeFileIcons == null)
                {
                    m_LargeFileIcons = new ImageList();
                    m_LargeFileIcons.ColorDepth = ColorDepth.Depth32Bit;
                    m_LargeFileIcons.ImageSize = new Size(32, 32);
                    m_LargeFileIcons.TransparentColor = System.Drawing.Color.Transparent;
                }
                return m_LargeFileIcons;
            }
        }

        /// <summary>
        /// Returns a reference to the list of file icons (small)
        /// </summary>
        public static ImageList SmallFileIcons
        {
            get
            {
                // Created on first use so the icon key from AssociatedIconKey and this list always
                // refer to the same instance.
                if (m_SmallFileIcons == null)
                {
                    m_SmallFileIcons = new ImageList();
                    m_SmallFileIcons.ColorDepth = ColorDepth.Depth32Bit;
                    m_SmallFileIcons.ImageSize = new Size(16, 16);
                    m_SmallFileIcons.TransparentColor = System.Drawing.Color.Transparent;
                }
                return m_SmallFileIcons;
            }
        }
    }
}
