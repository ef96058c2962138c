using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CalteBex.Gadgets.FileX
{

    /// <summary>
    /// Value type pairing a bookmark name with its directory; equality compares both fields with
    /// ordinal string equality, so null fields compare equal only to null.
    /// </summary>
    struct DirectoryBookmark
    {
        public string Name;
        public string Directory;

        /// <summary>
        /// Both fields are null, so Item returns this for an index past the end and callers can
        /// test it with ==.
        /// </summary>
        public static readonly DirectoryBookmark Empty = new DirectoryBookmark(null, null);

        public DirectoryBookmark(string name, string dir)
        {
            Name = name;
            Directory = dir;
        }

        public static bool operator !=(DirectoryBookmark value1, DirectoryBookmark value2)
        {
            return (value1.Name != value2.Name || value1.Directory != value2.Directory);
        }

        public static bool operator ==(DirectoryBookmark value1, DirectoryBookmark value2)
        {
            return (value1.Name == value2.Name && value1.Directory == value2.Directory);
        }

        public override int GetHashCode()
        {
            // Null fields add nothing, so Empty hashes to 0; the sum is order-free, so swapping
            // Name and Directory gives the same hash, which is allowed because Equals still tells
            // them apart.
            int hash = 0;
            if (Name != null)
                hash += Name.GetHashCode();
            if (Directory != null)
                hash += Directory.GetHashCode();

            return hash;
        }

        public override bool Equals(object obj)
        {
            // An exact type check, so a boxed bookmark is the only thing that can compare equal.
            if (obj != null && obj.GetType() == typeof(DirectoryBookmark))
            {
                DirectoryBookmark otherBookmark = (DirectoryBookmark)obj;
                return (Name == otherBookmark.Name && Directory == otherBookmark.Directory);
            }
            return false;
        }
    }

    /// <summary>
    /// <para>
    /// Manages the persistent bookmarks for the FileX directory tree view
    /// control.
    /// </para>
    /// All of the methods in this class are static and represent a wrapper
    /// to the persistent storage in the registry.
    /// </summary>
    class BookmarkManager
    {
        private static List<DirectoryBookmark> m_bkmrkCache;

        /// <summary>
        /// Every read opens a fresh key that the caller must Close; returns null when the settings
        /// key cannot be opened or created, and callers treat that as "no bookmarks".
        /// </summary>
        private static RegistryKey RegKey
        {
            get
            {
                RegistryKey bkmrkKey = null;
                RegistryKey topKey = null;
                try
                {
                    topKey = CommonUtility.GetPersistenceKey("FileX");
                    bkmrkKey = topKey.CreateSubKey("Bookmarks");
                }
                catch (Exception)
                {
                    bkmrkKey = null;
                }
                finally
                {
                    // The parent key is closed here; the returned child key stays usable on its
                    // own.
                    if (topKey != null) topKey.Close();
                }
                return bkmrkKey;
            }
        }

        /// <summary>
        /// Rebuilds the cache from the registry, one bookmark per value name; a missing key leaves
        /// the cache empty but non-null.
        /// </summary>
        private static void ReadFromRegistry()
        {
            if (m_bkmrkCache == null)
                m_bkmrkCache = new List<DirectoryBookmark>(10);
            else
                m_bkmrkCache.Clear();

            // add the bookmarks from the registry
            RegistryKey rkey = RegKey;
            if (rkey != null)
            {
                object rval;
                string[] vlist = rkey.GetValueNames();
                // Registry value names are unique, so a bookmark name maps to at most one
                // directory.
                foreach (string entry in vlist)
                {
                    rval = rkey.GetValue(entry);
                    if (rval != null)
                        m_bkmrkCache.Add(new DirectoryBookmark(entry, rval.ToString()));
                }
                rkey.Close();
            }
        }

        /// <summary>
        /// Returns the number of items in the cache
        /// </summary>
        public static int Count
        {
            get
            {
                if (m_bkmrkCache == null)
                    ReadFromRegistry();
                return m_bkmrkCache.Count;
            }
        }

        /// <summary>
        /// Returns the n-th bookmark in the list of bookmarks
        /// </summary>
        public static DirectoryBookmark Item(int idx)
        {
            if (m_bkmrkCache == null)
                ReadFromRegistry();
            // A negative index is not caught here and throws from the list indexer.
            if (idx < m_bkmrkCache.Count)
                return m_bkmrkCache[idx];
            else
                return DirectoryBookmark.Empty;
        }

        /// <summary>
        /// An iterator into the collection of bookmarks
        /// </summary>
        public static IEnumerable Bookmarks
        {
            get
            {
                // An empty cache is re-read on every enumeration, so bookmarks added from outside
                // show up once the list was empty.
                if (m_bkmrkCache == null || m_bkmrkCache.Count < 1)
                    ReadFromRegistry();
                // An index loop rather than foreach over the list, so a ReadFromRegistry during
                // enumeration does not throw a collection-modified error.
                for (int ii = 0; ii < m_bkmrkCache.Count; ii++)
                    yield return m_bkmrkCache[ii];
            }
        }

        /// <summary>
        /// Adds a bookmark to the persistent collection of bookmarks.
        /// <para>
        /// If the given bookmark is valid (name and directory), it is added to
        /// the persistent collection of bookmarks, which is then re-read into
        /// the in-memory collection.
        /// </para>
        /// </summary>
        /// <param name="name">the name of the bookmark</param>
        /// <param name="directory">the directory of the bookmark</param>
        /// <returns>returns true if the bookmark was valid</returns>
        public static bool AddBookmark(string name, string directory)
        {
            // Only rooted paths to directories that exist are stored; relative or missing paths
            // return false with nothing written.
            if (directory == null ||
                !System.IO.Path.IsPathRooted(directory) ||
                !System.IO.Directory.Exists(directory))
            {
                return false;
            }

            if (name == null || name.Length < 1)
            {
                // An empty name defaults to the last path segment, e.g. "C:\Work\Proj" gives
                // "Proj"; for a root such as "C:\" this is empty, and the path itself is the name,
                // since an empty name would write the key's default value, which no remove reaches.
                name = System.IO.Path.GetFileName(directory);
                if (name.Length < 1)
                    name = directory;
            }

            RegistryKey bkmrkKey;
            bool result = false;

            bkmrkKey = BookmarkManager.RegKey;
            if (bkmrkKey != null)
            {
                try
                {
                    // An existing name is overwritten, so adding a name twice replaces its
                    // directory.
                    bkmrkKey.SetValue(name, directory, RegistryValueKind.String);
                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
                finally
                {
                    // The cache is refreshed only after a successful write, while the key is still
                    // open.
                    if (result) ReadFromRegistry();
                    bkmrkKey.Close();
                }
            }
            return result;
        }

        public static void RemoveBookmark(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                BookmarkManager.RemoveBookmark(name, true);
            }
        }

        /// <summary>
        /// Deletes every name first and re-reads the registry once at the end instead of once per
        /// name.
        /// </summary>
        public static void RemoveBookmarks(string[] names)
        {
            if (names != null && names.Length > 0)
            {
                foreach (string name in names)
                {
                    if (!String.IsNullOrEmpty(name))
                        BookmarkManager.RemoveBookmark(name, false);
                }
                BookmarkManager.ReadFromRegistry();
            }
        }

        private static void RemoveBookmark(string name, bool refreshCache)
        {
            RegistryKey bkmrkKey = BookmarkManager.RegKey;
            if (bkmrkKey != null)
            {
                // false means a name that is not present is ignored instead of throwing.
                bkmrkKey.DeleteValue(name, false);
                if (refreshCache) BookmarkManager.ReadFromRegistry();
                bkmrkKey.Close();
            }
        }
    }
}
