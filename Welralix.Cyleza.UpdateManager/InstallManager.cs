/*
 * Checks that downloaded updates are complete and copies them into place. CanInstallUpdates reads
 * the updates.xml saved in the download folder and uses GetUpdateNodes to pick the updates newer
 * than the working-directory copy. It requires every listed file to exist in that folder.
 * InstallUpdates then copies every file in the folder into the current working directory,
 * overwriting existing files.
 */
using System.Xml;
using System.IO;

namespace Welralix.Cyleza.UpdateManager
{
    public class InstallManager
    {
        #region Public Methods
        public static bool CanInstallUpdates(string updatesDir) {
            if (string.IsNullOrEmpty(updatesDir)) return false;
            string updatesFullPath = updatesDir + "\\" + Common.UpdatesXML;
            if (File.Exists(updatesFullPath)) {
                XmlDocument updates = new XmlDocument();
                updates.Load(updatesFullPath);

                XmlDocument local = null;
                if (File.Exists(Common.UpdatesXML)) {
                    local = new XmlDocument();
                    local.Load(Common.UpdatesXML);
                }
                XmlNodeList nodes = HttpDownloadManager.GetUpdateNodes(updates, local);
                // No nodes means nothing is newer than the installed list, so there is nothing to
                // install.
                if (nodes.Count == 0) return false;
                foreach (XmlNode node in nodes) {
                    Update update = Common.updateXmlSer.Deserialize(new StringReader(node.OuterXml)) as Update;
                    if (update == null) return false;
                    foreach (FileProperties file in update.Files)
                        if (!File.Exists(updatesDir + "\\" + file.FileName)) return false;
                }
                return true;
            } else return false;
        }

        public static bool InstallUpdates(string updatesDir) {
            DirectoryInfo updatesDirInfo = new DirectoryInfo(updatesDir);
            foreach (FileInfo file in updatesDirInfo.GetFiles()) {
                try {
                    // This also copies updates.xml, so the next check counts from the newest
                    // installed update. If a copy fails, the method returns false, and files
                    // copied before it stay in place.
                    File.Copy(file.FullName, file.Name, true); 
                }
                catch { return false; }
            }
            return true;
        }
        #endregion
    }
}
