/*
 * Loads settings, possibly starts the updater or records an update date, then runs the main window
 * with the same settings object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Welralix.Cyleza;

namespace Welralix.Cyleza.Startup
{
    internal static class Program
    {
        #region Fields

        private static CylezaSettings settings;
        private static string updaterExe = @"Updater.exe";

        #endregion

        [STAThread]
        private static void Main(string[] args)
        {
            settings = new CylezaSettings();
            settings.Reload();

            // args:
            //  0 - "r" for restart
            //  1 - updated
            bool restart = false;
            bool updated = false;
            if (args != null && args.Length == 2)
            {
                restart = args[0] == "r";
                // Throws unless the second argument parses as a boolean, such as "True" or
                // "false".
                updated = bool.Parse(args[1]);
            }

            TimeSpan sinceLastCheck = DateTime.Today - settings.LastUpdateCheckDate;
            // Days counts whole days, so a check recorded on the 1st lets the updater run again
            // from the 4th; restarts never start it.
            if (!restart && File.Exists(updaterExe) && sinceLastCheck.Days >= 3)
            {
                settings.LastUpdateCheckDate = DateTime.Today;
                var ps = new Process();
                ps.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                ps.StartInfo.FileName = updaterExe;
                // The updater receives this process's id as its only argument, while this process
                // goes on to open the main window.
                ps.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
                ps.Start();
            }
            else
            {
                if (updated)
                    settings.LastUpdateDate = DateTime.Today;
            }

            var application = new Application();
            application.Run(new WindowMain(settings));
        }
        
    }
}
