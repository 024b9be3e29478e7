/*
 * Brings a local download folder up to date with the server's update list. CheckUpdates downloads
 * updates.xml over HTTP and stops early if it equals the copy saved in the folder. Otherwise
 * GetUpdateNodes picks the updates listed after the last one in the working directory's
 * updates.xml, and DownloadUpdates fetches their files. The new list is saved only after every
 * file succeeds. InstallManager reuses GetUpdateNodes to decide what to install.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.IO;
using System.Net.Cache;

namespace Welralix.Cyleza.UpdateManager
{
    public class HttpDownloadManager
    {
        /// <summary>
        /// This is "Update", the element name XmlSerializer gives the Update class, since that
        /// class sets no root attribute.
        /// </summary>
        private static string updateNode = typeof(Update).Name;

        #region Public Methods
        /// <summary>
        /// Загружает список доступных обновлений
        /// </summary>
        /// <param name="updatesDir">Папка скачивания обновлений</param>
        /// <returns>True в случае успеха и False в противном случае</returns>
        public static bool CheckUpdates(string updatesDir) {
            if (string.IsNullOrEmpty(updatesDir)) return false;
            // A folder that cannot be created, for example because of invalid characters or
            // missing rights, makes the call return false.
            if (!Directory.Exists(updatesDir)) {
                try {
                    Directory.CreateDirectory(updatesDir);
                } catch { return false; }
            }
            XmlDocument newUpdates = new XmlDocument();

            // Пытаемся скачать updates.xml
            Stream inpStream = DownloadFile(Common.HttpRoot + Common.UpdatesXML);
            if (inpStream != null) using (inpStream) newUpdates.Load(inpStream);
            else return false;

            // This is the server list saved by an earlier fully successful run. If it matches the
            // fresh download exactly, every listed file is already in the folder.
            string currentUpdatesFullPath = updatesDir + "\\" + Common.UpdatesXML;
            if (File.Exists(currentUpdatesFullPath)) {
                XmlDocument currentUpdates = new XmlDocument();
                currentUpdates.Load(currentUpdatesFullPath);

                if (currentUpdates.OuterXml == newUpdates.OuterXml) {
                    return true;
                }
            }
            // This is the updates.xml in the current working directory, which InstallUpdates
            // copies there. Its last Update marks what is installed. Without it, every update node
            // is selected.
            XmlDocument localUpdates = null;
            if (File.Exists(Common.UpdatesXML)) {
                localUpdates = new XmlDocument();
                localUpdates.Load(Common.UpdatesXML);
            }
            XmlNodeList updateNodes = GetUpdateNodes(newUpdates, localUpdates);
            if (!DownloadUpdates(updateNodes, updatesDir)) return false;
            // The list is saved last, so a run that fails part-way is repeated in full on the next
            // call.
            newUpdates.Save(currentUpdatesFullPath);
            return true;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Returns the Update nodes of updatedXml that follow the node whose Id equals the Id of
        /// the last Update in currentXml. Example: the current list ends with Id 3 and the server
        /// has 1,2,3,4,5, so 4 and 5 are returned. If that Id is absent from updatedXml, the result
        /// is empty. With no current list, or no Id attribute, all Update nodes are returned.
        /// </summary>
        internal static XmlNodeList GetUpdateNodes(XmlDocument updatedXml, XmlDocument currentXml) {
            if(updatedXml==null) return null;
            XmlAttribute id = null;
            if (currentXml != null) {
                XmlNodeList nodes = currentXml.GetElementsByTagName(updateNode);
                if (nodes.Count > 0) {
                    XmlNode node = nodes[nodes.Count - 1];
                    id = node.Attributes["Id"];
                }
            }
            string xPath;
            if (id != null) {
                // XPath 1.0 string literals have no escapes, so the Id is wrapped in whichever
                // quote character it does not contain.
                string quotedId = id.Value.Contains("'") ? "\"" + id.Value + "\"" : "'" + id.Value + "'";
                xPath = string.Format("//{0}[preceding-sibling::{0}[@Id={1}]]",
                    updateNode, quotedId);
            }
            else xPath = string.Format("//{0}", updateNode);
            return updatedXml.SelectNodes(xPath);
        }

        /// <summary>
        /// Merges the files of all selected updates by FileName, so each file is fetched once and a
        /// later update's RelPath wins. Example: if a.dll appears in updates 4 and 5, it is fetched
        /// from 5's path. The first failure returns false, and files already written stay on disk.
        /// </summary>
        private static bool DownloadUpdates(XmlNodeList list, string directory) {
            Dictionary<string, string> filesToDownload = new Dictionary<string, string>();
            foreach (XmlNode node in list) {
                Update update = Common.updateXmlSer.Deserialize(new StringReader(node.OuterXml)) as Update;
                if (update == null) return false;
                foreach (FileProperties file in update.Files) {
                    if (filesToDownload.ContainsKey(file.FileName))
                        filesToDownload[file.FileName] = file.RelPath;
                    else filesToDownload.Add(file.FileName, file.RelPath);
                }
            }

            foreach (KeyValuePair<string, string> file in filesToDownload) {
                string fileFullPath = Path.Combine(directory, file.Key);
                // Rejects names such as "..\x", or rooted names, that resolve outside the download
                // folder.
                if (!IsInsideDirectory(directory, fileFullPath)) return false;
                using (FileStream fileToCreate = File.Open(fileFullPath, FileMode.Create, FileAccess.Write)) {
                    Stream loadedFile;
                    long length = DownloadFile(Common.HttpRoot + file.Value, out loadedFile);
                    if (loadedFile != null) using (loadedFile) Common.CopyStream(loadedFile, fileToCreate);
                    else return false;
                    // A short transfer makes the written length differ from ContentLength, and the
                    // method returns false.
                    if (fileToCreate.Length != length) return false;
                }
            }

            return true;
        }

        private static bool IsInsideDirectory(string directory, string path) {
            string baseFull = Path.GetFullPath(directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Exceptions are swallowed. The result is null when the request itself fails, or when the
        /// stream's Length differs from ContentLength. The caller disposes the stream.
        /// </summary>
        internal static Stream DownloadFile(string url) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            Stream stream = null;
            try {
                HttpWebResponse response=(HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                if (stream.Length != response.ContentLength) return null;
            } catch { }
            return stream;
        }
        
        /// <summary>
        /// On failure, the stream is null and the returned length is 0. Otherwise the caller gets
        /// the stream and the server's ContentLength, and must dispose the stream.
        /// </summary>
        internal static long DownloadFile(string url,out Stream stream) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            long length = 0;
            stream = null;
            try {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                length = response.ContentLength;
            }
            catch { }
            return length;
        }

        #endregion
    }
}
