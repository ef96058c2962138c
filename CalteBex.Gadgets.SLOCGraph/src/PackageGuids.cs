/*
 * Declares the package, command-set, tool-window and tool-window persistence GUIDs twice: as
 * string constants, which attribute arguments require, and as Guid values parsed from those same
 * strings for use at run time, such as building the CommandIDs in the package's Initialize.
 */
using System;

namespace CalteBex.Gadgets.SLOCGraph
{
    static class PackageGuids
    {
        public const string guidSLOCGraphTWString = "d14bd5c8-78cb-4f18-827b-a60f4609b62f";
        public const string guidSLOCGraphCmdSetString = "18839481-4e65-4447-981c-ddfba110d1b8";
        public const string guidSLOCGraphPackageString = "777b0592-d79c-4548-a23d-c4bcdbadff5f";

        public const string guidSLOCGraphToolWindowPersistString = "e8e83edf-9fa0-41d6-8b1a-1d9f25cb4606";

        public static readonly Guid guidSLOCGraphTW = new Guid(guidSLOCGraphTWString);
        public static readonly Guid guidSLOCGraphCmdSet = new Guid(guidSLOCGraphCmdSetString);
        public static readonly Guid guidSLOCGraphPackage = new Guid(guidSLOCGraphPackageString);

        public static readonly Guid guidSLOCGraphToolWindowPersist = new Guid(guidSLOCGraphToolWindowPersistString);
    };
}
