// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: the item templates that
// DTE.ItemOperations.NewFile fills a new file from ("General\Visual C# Class", ...).
using System.IO;

namespace CalteBex.Ide
{
    public static class ItemTemplates
    {
        /// <summary>The text of a new file made from the template; a template not known here gives an empty file.</summary>
        public static string Text(string item, string name)
        {
            string safe = System.Text.RegularExpressions.Regex.Replace(Path.GetFileNameWithoutExtension(name), @"\W", "_");
            switch ((item ?? "").Replace('/', '\\').ToLowerInvariant())
            {
                case "general\\visual c# class":
                    return "using System;\r\nusing System.Collections.Generic;\r\nusing System.Text;\r\n\r\nnamespace " + safe +
                        "\r\n{\r\n    class " + safe + "\r\n    {\r\n    }\r\n}\r\n";
                default:
                    return "";
            }
        }
    }
}
