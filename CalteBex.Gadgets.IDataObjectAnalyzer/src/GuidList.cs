/*
 * Holds the identifiers of the package, its command set, the tool window's persistence slot and
 * the toolbar command set. Each one is kept as a constant string, because attribute arguments must
 * be constants, and as a Guid parsed once when the type initializes.
 */
using System;

namespace CalteBex.Gadgets.IDataObjectAnalyzer
{
    static class GuidList
    {
        public const string guidIDataObjectAnalyzerPkgString = "f9385f79-f06c-462d-adfb-dc8ad1777daa";
        public const string guidIDataObjectAnalyzerCmdSetString = "b7cba837-0948-4f45-90d5-552c635ac0cd";
        public const string guidToolWindowPersistanceString = "850032df-c42e-4da6-a08c-d59d3ac895ec";

        /// <summary>
        /// MyToolWindow uses this set, together with the menu id, to name the toolbar it shows.
        /// </summary>
        public const string guidIDataObjectAnalyzerTWCmdSetString = "C924F90C-4776-4b16-BFE2-1C87B8EE4AF6";

        public static readonly Guid guidIDataObjectAnalyzerPkg = new Guid(guidIDataObjectAnalyzerPkgString);
        public static readonly Guid guidIDataObjectAnalyzerCmdSet = new Guid(guidIDataObjectAnalyzerCmdSetString);
        public static readonly Guid guidToolWindowPersistance = new Guid(guidToolWindowPersistanceString);
        
        public static readonly Guid guidIDataObjectAnalyzerTWCmdSet = new Guid(guidIDataObjectAnalyzerTWCmdSetString);
    }
}
