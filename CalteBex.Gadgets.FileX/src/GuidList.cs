/*
 * Holds each identifier the package uses twice: as a string constant that attributes can take, and
 * as a Guid parsed once from it for runtime use.
 */
using System;

namespace CalteBex.Gadgets.FileX
{
    static class GuidList
    {
        /// <summary>
        /// Attributes such as Guid accept only compile-time constants, so these stay strings.
        /// </summary>
        public const string guidFileXPkgString = "0561ef11-cb2a-4901-a43e-0897837f331e";
        public const string guidFileXCmdSetString = "25c45dc3-280b-42a4-ba73-cd724e234439";
        public const string guidFileXToolbarString = "D49F429A-F77F-4F82-B157-9A799052DC91";
        public const string guidFileXContextMenuString = "ADB9C0B8-079B-43CA-89B7-B78196824C64";
        public const string guidToolWindowPersistanceString = "1cec0fb0-35bb-4508-aacb-0c63ae724e22";

        public static readonly Guid guidFileXPkg = new Guid(guidFileXPkgString);
        /// <summary>
        /// Used to build the CommandIDs and to match the command group in Exec and QueryStatus.
        /// </summary>
        public static readonly Guid guidFileXCmdSet = new Guid(guidFileXCmdSetString);
        public static readonly Guid guidFileXToolbar = new Guid(guidFileXToolbarString);
        public static readonly Guid guidFileXContextMenu = new Guid(guidFileXContextMenuString);
        public static readonly Guid guidToolWindowPersistance = new Guid(guidToolWindowPersistanceString);
    };
}
