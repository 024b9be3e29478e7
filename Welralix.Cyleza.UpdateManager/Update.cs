/*
 * Describes one update as XML. Id and NewsUrl are written as attributes, each file as a
 * FileProperties element, and Data as an element. Every constructor sets Data to the local time of
 * construction. The parameterless constructor is the one XmlSerializer uses when reading. The
 * string-array constructor wraps each path in a FileProperties when an update is published.
 */
using System;

namespace Welralix.Cyleza.UpdateManager
{
    [Serializable]
    public class Update
    {
        #region Properties
        private FileProperties[] files;
        private string descriptionUrl;
        private string id;
        /// <summary>
        /// When an update is read from XML, this holds the stored value if the element is present;
        /// otherwise it keeps the construction time.
        /// </summary>
        private DateTime data;

        [System.Xml.Serialization.XmlAttribute("Id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        [System.Xml.Serialization.XmlAttribute("NewsUrl")]
        public string DescriptionUrl
        {
            get { return descriptionUrl; }
            set { descriptionUrl = value; }
        }
        [System.Xml.Serialization.XmlElement("FileProperties")]
        public FileProperties[] Files
        {
            get { return files; }
            set { files = value; }
        }
        public DateTime Data
        {
            get { return data; }
            set { data = value; }
        }
        #endregion
        #region Constructors
        public Update()
        {
            files = null;
            descriptionUrl = null;
            id = null;
            this.Data = DateTime.Now;
        }

        public Update(string descriptionUrl, FileProperties[] files, string id)
        {
            this.DescriptionUrl = descriptionUrl;
            this.Files = files;
            this.Id = id;
            this.Data = DateTime.Now;
        }

        /// <summary>
        /// The FileProperties keep the order of the input paths. A null array throws at
        /// files.Length.
        /// </summary>
        public Update(string descriptionUrl, string[] files, string id)
        {
            this.Files = new FileProperties[files.Length];
            for (int a = 0; a < files.Length; a++) Files[a] = new FileProperties(files[a]);
            this.DescriptionUrl = descriptionUrl;
            this.Id = id;
            this.Data = DateTime.Now;
        }
        #endregion
    }
}
