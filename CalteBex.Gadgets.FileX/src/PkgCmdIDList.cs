namespace CalteBex.Gadgets.FileX
{
    /// <summary>
    /// Helper class that exposes all command IDs used across VS Package.
    /// </summary>
    internal static class PkgCmdIDList
    {
        // command sets
        public const uint cmdidShowFileExplorer = unchecked((uint)0x101);   // 0x0100 - 0x0fff
        /// <summary>
        /// These two are group IDs inside their own ranges, not command IDs.
        /// </summary>
        public const uint TWToolbar = unchecked((uint)0x300);               // 0x0300 - 0x03ff
        public const uint FileXCtxMenu = unchecked((uint)0x400);            // 0x0400 - 0x04ff

        // view args
        public const uint cmdidShowListView = unchecked((uint)0x0201);
        public const uint cmdidShowDetailView = unchecked((uint)0x0202);
        public const uint cmdidShowIconView = unchecked((uint)0x0203);
        public const uint cmdidRefresh = unchecked((uint)0x0204);
        public const uint cmdidNavTo = unchecked((uint)0x0205);

        // files
        public const uint cmdidOpenProjAsText = unchecked((uint)0x0301);
        // bookmarks
        public const uint cmdidAddBookmark = unchecked((uint)0x0302);
        public const uint cmdidRemoveBookmarks = unchecked((uint)0x0303);
        /// <summary>
        /// Dynamic bookmark commands take consecutive IDs from here; the handler count grows with
        /// bookmarks and is not compared against cmdidBookmarkEnd.
        /// </summary>
        public const uint cmdidBookmarkStart = unchecked((uint)0x0310);
        public const uint cmdidBookmarkEnd = unchecked((uint)0x0350);
    };
};
