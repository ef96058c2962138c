// Guids.cs
// MUST match guids.h
using System;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// Keeps each package, command-set and menu identifier twice: as a string constant, usable
    /// where attributes need compile-time constants, and as a Guid value created once when the
    /// class is first used.
    /// </summary>
    static class GuidList
    {
        public const string guidRPCorePkgString = "9be1c112-55b7-47c8-a055-1e2a6bf7cb0d";
        public const string guidRPCoreCmdSetString = "778ecae8-b990-4976-9349-8f6621acb711";

        public const string guidGadgetsMainMenuString = "FD24B235-AE73-47e7-A2EA-F0B7D467A988";
        public const string guidToolsMainMenuString = "79162e54-d309-440e-932d-78261748c925";

        /// <summary>
        /// Each Guid is parsed from the matching string constant above, so changing one string
        /// changes both forms.
        /// </summary>
        public static readonly Guid guidRPCorePkg = new Guid(guidRPCorePkgString);
        public static readonly Guid guidRPCoreCmdSet = new Guid(guidRPCoreCmdSetString);

        public static readonly Guid guidGadgetsMainMenu = new Guid(guidGadgetsMainMenuString);
        public static readonly Guid guidToolsMainMenu = new Guid(guidToolsMainMenuString);

    };
}
