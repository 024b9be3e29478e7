/*
 * Runs the update managers and the updater program against a local stub server that serves both
 * FTP and HTTP. The UpdateServer fixture starts that stub once for the whole collection and passes
 * its two ports through environment variables. Each test resets the server's updates.xml to an
 * empty root and moves the process working directory to a fresh folder. Tests publish files
 * through FtpUploadManager, download them into work/updates with HttpDownloadManager and install
 * them with InstallManager or Updater.exe. Because the current directory is process-wide, these
 * tests rely on the collection never running them in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Welralix.Cyleza.UpdateManager;
using Xunit;

namespace Cyleza.Tests
{
    /// <summary>Starts stubs/updateserver.py on free ports and points Common's roots at it.</summary>
    public class UpdateServer : IDisposable
    {
        public readonly string Root = TestFiles.NewFolder();
        private readonly Process server;

        public UpdateServer()
        {
            // Both roots end in /updates/, matching ServerXml and the Root/updates paths the tests
            // read back.
            int ftpPort = FreePort(), httpPort = FreePort();
            Environment.SetEnvironmentVariable("CYLEZA_FTP_ROOT", "ftp://127.0.0.1:" + ftpPort + "/updates/");
            Environment.SetEnvironmentVariable("CYLEZA_HTTP_ROOT", "http://127.0.0.1:" + httpPort + "/updates/");
            // The script path and Root are quoted, so folders with spaces still arrive as single
            // arguments.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("\"{0}\" \"{1}\" {2} {3}", TestFiles.FromRepo("stubs/updateserver.py"), Root, ftpPort, httpPort)) { UseShellExecute = false });
            // Tries to connect to the FTP port up to 100 times, 100 ms apart, which is about 10
            // seconds in all, and carries on even if the port never answers.
            for (int i = 0; i < 100 && !Answers(ftpPort); i++) Thread.Sleep(100);
        }

        public string ServerXml { get { return Path.Combine(Root, "updates", "updates.xml"); } }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free loopback port, and stopping the listener frees it
            // again for the stub.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Answers(int port)
        {
            // Any accepted connection counts as ready, while a refused one raises SocketException.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one UpdateServer for every class in this collection and runs those classes one
    /// after another.
    /// </summary>
    [CollectionDefinition("update server")]
    public class UpdateServerCollection : ICollectionFixture<UpdateServer> { }

    [Collection("update server")]
    public class UpdateTests
    {
        private readonly UpdateServer server;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own work folder.
        /// </summary>
        private readonly string work = TestFiles.NewFolder();
        private readonly string updates;

        public UpdateTests(UpdateServer server)
        {
            this.server = server;
            // Emptying the server list keeps updates published by earlier tests out of this one.
            File.WriteAllText(server.ServerXml, "<Updates />");
            Environment.CurrentDirectory = work;
            updates = Path.Combine(work, "updates");
        }

        /// <summary>
        /// Each file's content is "id name", so an assert can tell which update's copy ended up
        /// where.
        /// </summary>
        private string[] Publish(string id, params string[] names)
        {
            string source = TestFiles.NewFolder();
            string[] files = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                files[i] = Path.Combine(source, names[i]);
                File.WriteAllText(files[i], id + " " + names[i]);
            }
            Assert.True(FtpUploadManager.UploadUpdates(files, id, "http://news/" + id));
            return files;
        }

        [Fact]
        public void UploadPublishesFilesAndUpdateEntry()
        {
            Publish("1.1", "a.txt", "b.txt");
            Assert.Equal("1.1 a.txt", File.ReadAllText(Path.Combine(server.Root, "updates", "1.1", "a.txt")));
            XmlDocument xml = new XmlDocument();
            xml.Load(server.ServerXml);
            XmlElement update = (XmlElement)xml.DocumentElement.SelectSingleNode("Update");
            Assert.Equal("1.1", update.GetAttribute("Id"));
            Assert.Equal("http://news/1.1", update.GetAttribute("NewsUrl"));
            // RelPath joins the update id and the file name with a backslash, for example
            // 1.1\a.txt.
            Assert.Equal(2, update.SelectNodes("FileProperties[RelPath='1.1\\a.txt' or RelPath='1.1\\b.txt']").Count);

            // A missing source file makes the upload report false.
            Assert.False(FtpUploadManager.UploadUpdates(new[] { Path.Combine(work, "missing.txt") }, "1.2", "n"));
        }

        [Fact]
        public void CheckDownloadsPendingUpdatesOnce()
        {
            Publish("2.1", "a.txt");
            Publish("2.2", "b.txt");
            Assert.True(HttpDownloadManager.CheckUpdates(updates));
            Assert.Equal("2.2 b.txt", File.ReadAllText(Path.Combine(updates, "b.txt")));
            Assert.Contains("Id=\"2.2\"", File.ReadAllText(Path.Combine(updates, "updates.xml")));

            // Deleting a.txt and checking again proves that already recorded updates are not
            // fetched a second time.
            File.Delete(Path.Combine(updates, "a.txt"));
            Assert.True(HttpDownloadManager.CheckUpdates(updates));
            Assert.False(File.Exists(Path.Combine(updates, "a.txt")));

            // A later update's b.txt, shorter than the one already downloaded, replaces it whole.
            Publish("2", "b.txt");
            Assert.True(HttpDownloadManager.CheckUpdates(updates));
            // Writing the 7 characters of "2 b.txt" over the 9 of "2.2 b.txt" without truncating
            // would leave "2 b.txtxt".
            Assert.Equal("2 b.txt", File.ReadAllText(Path.Combine(updates, "b.txt")));

            File.Delete(server.ServerXml);
            // Without a server list, the check reports false.
            Assert.False(HttpDownloadManager.CheckUpdates(updates));
        }

        [Fact]
        public void InstallNeedsEveryFileAndMovesTheStartingPoint()
        {
            Publish("3.1", "a.txt", "b.txt");
            Assert.True(HttpDownloadManager.CheckUpdates(updates));
            // Moving one downloaded file out of the folder is enough to block installation.
            File.Move(Path.Combine(updates, "b.txt"), Path.Combine(work, "b.bak"));
            Assert.False(InstallManager.CanInstallUpdates(updates));
            File.Move(Path.Combine(work, "b.bak"), Path.Combine(updates, "b.txt"));
            Assert.True(InstallManager.CanInstallUpdates(updates));

            // The files are installed into the current directory, which is work.
            Assert.True(InstallManager.InstallUpdates(updates));
            Assert.Equal("3.1 a.txt", File.ReadAllText(Path.Combine(work, "a.txt")));
            Assert.False(InstallManager.CanInstallUpdates(updates));

            Publish("3.2", "c.txt");
            // Only c.txt should come down, because the installed 3.1 no longer counts as pending.
            File.Delete(Path.Combine(updates, "a.txt"));
            Assert.True(HttpDownloadManager.CheckUpdates(updates));
            Assert.True(File.Exists(Path.Combine(updates, "c.txt")));
            Assert.False(File.Exists(Path.Combine(updates, "a.txt")));
        }

        [Fact]
        public void UpdaterWaitsForTheAppInstallsAndRestartsIt()
        {
            string args = Path.Combine(work, "args.txt");
            // The fake Cyleza.exe writes its arguments to args.txt, so the restart and its
            // arguments can be checked.
            File.WriteAllText(Path.Combine(work, "Cyleza.exe"), "#!/bin/sh\necho \"$@\" > \"" + args + "\"\n");
            Process.Start("chmod", "+x Cyleza.exe").WaitForExit();
            Process app = Process.Start("sleep", "60");
            // With nothing published, the updater exits within 30 seconds and leaves the app
            // running.
            Assert.True(StartUpdater(app.Id).WaitForExit(30000));
            Assert.False(app.HasExited);

            Publish("4.1", "a.txt");
            // Under Mono, CloseMainWindow ends a process that has no window.
            Assert.True(StartUpdater(app.Id).WaitForExit(30000));
            Assert.True(app.HasExited);
            Assert.Equal("4.1 a.txt", File.ReadAllText(Path.Combine(work, "a.txt")));
            // The restarted script runs on its own, so the test polls up to 5 seconds for its
            // output.
            for (int i = 0; i < 50 && !File.Exists(args); i++) Thread.Sleep(100);
            Assert.Equal("r True", File.ReadAllText(args).Trim());
        }

        private Process StartUpdater(int appId)
        {
            // Runs Updater.exe from the test output folder under mono, in work, with the app's
            // process id as its only argument.
            return Process.Start(new ProcessStartInfo("mono", "\"" + TestFiles.FromTests("Updater.exe") + "\" " + appId) { UseShellExecute = false, WorkingDirectory = work });
        }
    }
}
