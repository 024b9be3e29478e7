/*
 * Holds one file's name, install-relative path and full local path or address; FullPath has no
 * setter, so only a constructor sets it, and RelPath always starts empty.
 */
using System;
using System.IO;

namespace Welralix.Cyleza.UpdateManager
{
	[Serializable()]
	public class FileProperties
	{
		private string fileName;
		private string relPath;
		private string fullPath;

		public FileProperties()
		{
			FileName = string.Empty;
			RelPath = string.Empty;
			fullPath = string.Empty;
		}

		public FileProperties(string url)
		{
			// Path.GetFileName keeps only the text after the last slash, so "dir/a.exe" gives
			// "a.exe".
			FileName = Path.GetFileName(url);
			RelPath = string.Empty;
			fullPath = url;
		}

		public FileProperties(FileInfo fi)
		{
			// Name has no directory part, while FullName is the absolute path on disk.
			FileName = fi.Name;
			RelPath = string.Empty;
			fullPath = fi.FullName;
		}

		public string RelPath
		{
			get { return relPath; }
			set { relPath = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string FullPath
		{
			get { return fullPath; }
		}
	}
}
