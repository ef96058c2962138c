// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: its entry point.
using System;
using System.Windows.Forms;

namespace CalteBex.Ide
{
    static class Program
    {
        /// <summary>Ide.exe [solution.sln]: opens the main window with every package of its folder loaded.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var ide = new IdeForm();
            ide.LoadPackages();
            if (args.Length > 0)
                ide.OpenSolution(args[0]);
            Application.Run(ide);
        }
    }
}
