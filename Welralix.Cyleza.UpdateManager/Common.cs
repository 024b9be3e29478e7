/*
 * Holds the settings shared by the update code and a stream-copy helper. The FTP and HTTP roots
 * come from environment variables, with built-in fallbacks; one XmlSerializer for Update is reused
 * everywhere.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using System.Net.Cache;

namespace Welralix.Cyleza.UpdateManager
{
    class Common
    {
        public static readonly string FtpRoot = Environment.GetEnvironmentVariable("CYLEZA_FTP_ROOT") ?? "ftp://203.0.113.10/updates/";
        public static readonly string HttpRoot = Environment.GetEnvironmentVariable("CYLEZA_HTTP_ROOT") ?? "http://updates.example/updates/";
        public static readonly string UpdatesXML = "updates.xml";
        public static NetworkCredential Credential = new NetworkCredential("<ftp-user>", "<ftp-password>");
        internal static XmlSerializer updateXmlSer = new XmlSerializer(typeof(Update));

        /// <summary>
        /// Rewinds the source first. A stream that cannot seek throws, the error is ignored, and
        /// copying starts from its current position. It then copies in 4096-byte chunks until Read
        /// returns 0.
        /// </summary>
        public static void CopyStream(Stream source, Stream target) {
            byte[] buff = new byte[4096];
            try {
                source.Seek(0, SeekOrigin.Begin);
            } catch { }
            int copied;
            while ((copied = source.Read(buff, 0, buff.Length)) > 0) target.Write(buff, 0, copied);
        }
    }
}
