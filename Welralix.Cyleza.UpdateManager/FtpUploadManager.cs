using System.Xml;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace Welralix.Cyleza.UpdateManager
{
    public class FtpUploadManager
    {
        #region Public Methods
        /// <summary>
        /// Загружает обновления на сервер
        /// </summary>
        /// <param name="files">Полные пути обновлённых файлов</param>
        /// <param name="updateId">Идентификатор обновления</param>
        /// <param name="newsUrl">URL страницы с описанием обновления</param>
        /// <returns>True в случае успеха и False в противном случае</returns>
        public static bool UploadUpdates(string[] files, string updateId, string newsUrl) {
            Update newUpdate = new Update(newsUrl, files, updateId);
            string rootUpdateFolder = string.Format("{0}{1}/", Common.FtpRoot, updateId);
            if (!MakeDirectory(rootUpdateFolder)) return false;
            // Загружаем файлы
            if (!UploadFiles(newUpdate.Files, updateId))
                return false;
            // Записываем xml-файл
            XmlDocument updatesXml = new XmlDocument();
            Stream inpStream = HttpDownloadManager.DownloadFile(Common.HttpRoot + Common.UpdatesXML);
            if (inpStream != null) using (inpStream) updatesXml.Load(inpStream);
            else return false;
            updatesXml.DocumentElement.InnerXml += GetUpdateOuterXml(newUpdate);
            MemoryStream outputStream = new MemoryStream();
            updatesXml.Save(outputStream);
            if (!UploadFile(outputStream, Common.FtpRoot + Common.UpdatesXML))
                return false;
            return true;
        }
        #endregion
        #region Private Methods
        private static string GetUpdateOuterXml(Update update) {
            TextWriter writer = new StringWriter();
            Common.updateXmlSer.Serialize(writer, update);
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = writer.ToString();
            return doc.DocumentElement.OuterXml;
        }

        private static bool UploadFiles(FileProperties[] files, string updateFolder) {
            foreach (FileProperties file in files) {
                if (!File.Exists(file.FullPath))
                    return false;
                string relPath = updateFolder + "\\" + file.FileName;
                using (FileStream fileToUpload = File.Open(file.FullPath, FileMode.Open)) {
                    string ftpPath = Common.FtpRoot + relPath;
                    if (!UploadFile(fileToUpload, ftpPath))
                        return false;
                    if (GetFtpFileSize(ftpPath) != fileToUpload.Length)
                        return false;
                }
                file.RelPath = relPath;
            }         
            return true;
        }
        /// <summary>
        /// Создаёт папку на сервере обновлений
        /// </summary>
        /// <param name="updatePath">Полный путь к создаваемой папке</param>
        /// <returns>True в начае успеха и False в противном случае</returns>
        private static bool MakeDirectory(string updatePath) {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(updatePath);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = Common.Credential;
            try {
                request.GetResponse().Close();
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Загружает файл на сервер обновлений
        /// </summary>
        /// <param name="fs">Файл для загрузки на сервер</param>
        /// <param name="fileFullPath">Полный путь назначения</param>
        /// <returns>True в начае успеха и False в противном случае</returns>
        private static bool UploadFile(Stream fs, string fileFullPath) {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(fileFullPath);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = Common.Credential;
            request.ContentLength = fs.Length;

            using (Stream s = request.GetRequestStream()) {
                Common.CopyStream(fs, s);
            }
            try {
                request.GetResponse().Close();
                return true;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Возвращает размер файла, загруженного на FTP-сервер
        /// </summary>
        /// <param name="url">Полный путь к файлу</param>
        /// <returns>Размер указанного файла</returns>
        internal static long GetFtpFileSize(string url) {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Credentials = Common.Credential;
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            request.Method = WebRequestMethods.Ftp.GetFileSize;
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                return response.ContentLength;
        }
        #endregion
    }
}
