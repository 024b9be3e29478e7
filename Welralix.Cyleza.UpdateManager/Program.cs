/*
 * Updater.exe, started by the application with its own process id: downloads the pending updates
 * into the updates folder and, when they can be installed, closes the application, installs them
 * and starts it again with "r" and whether installing succeeded.
 */
using System.Diagnostics;
using System.IO;

namespace Welralix.Cyleza.UpdateManager
{
    internal static class Program
    {
        private const string AppExe = "Cyleza.exe";

        private static void Main(string[] args)
        {
            string updatesDir = Path.GetFullPath("updates");
            if (!HttpDownloadManager.CheckUpdates(updatesDir) || !InstallManager.CanInstallUpdates(updatesDir)) return;

            Process app = Process.GetProcessById(int.Parse(args[0]));
            app.CloseMainWindow();
            app.WaitForExit();

            bool updated = InstallManager.InstallUpdates(updatesDir);
            Process.Start(AppExe, "r " + updated);
        }
    }
}
