/*
 * Converts between a directory tree and an Open Packaging Conventions package. Zip stores each
 * file as a part named by its path relative to the source folder, and Unzip writes each part back
 * to that relative path under a target folder. Both copy through CopyStream, which rewinds the
 * source before copying in 4096-byte chunks, so every source stream must be seekable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace Welralix.Cyleza.Model
{
	public class PackageUtils
	{
		public static void Unzip(string fromPath, string toPath)
		{
			using (FileStream stream = File.OpenRead(fromPath))
			{
				Unzip(stream, toPath);
			}
		}

		public static void Unzip(Stream stream, string toPath)
		{
			// The target folder is deleted with all its contents before extraction, so anything
			// already there is lost.
			DirectoryInfo directory = new DirectoryInfo(toPath);
			if (directory.Exists)
				directory.Delete(true);
			directory.Create();
			// Rewinding lets a stream that was already read or written be passed in.
			stream.Seek(0L, SeekOrigin.Begin);
			using (Package package = Package.Open(stream))
			{
				foreach (PackagePart part in package.GetParts())
				{
					// Part URIs start with '/', for example '/data/map.xml'; trimming gives
					// 'data/map.xml', which resolves under toPath, and toPath must be an absolute
					// path.
					string relativePath = part.Uri.ToString().TrimStart('/');
					Uri relativeUri = new Uri(relativePath, UriKind.Relative);
					Uri targetUri = new Uri(new Uri(toPath, UriKind.Absolute), relativeUri);
					// Creates the part's subfolders before its file is opened.
					Directory.CreateDirectory(Path.GetDirectoryName(targetUri.LocalPath));
					using (FileStream target = new FileStream(targetUri.LocalPath, FileMode.Create))
					{
						CopyStream(part.GetStream(), target);
					}
				}
			}
		}

		public static void Zip(string fromPath, string toPath)
		{
			Uri baseUri = new Uri(fromPath);
			try
			{
				using (Package package = Package.Open(toPath, FileMode.Create))
				{
					foreach (string file in IteratePath(fromPath))
					{
						// Each file's path relative to fromPath becomes its part name, and every
						// part gets the text/plain content type whatever the file holds.
						Uri partUri = PackUriHelper.CreatePartUri(baseUri.MakeRelativeUri(new Uri(file)));
						PackagePart part = package.CreatePart(partUri, "text/plain");
						using (FileStream source = File.Open(file, FileMode.Open))
						{
							CopyStream(source, part.GetStream());
						}
					}
				}
			}
			catch (IOException ex)
			{
				throw ex;
			}
			catch (UnauthorizedAccessException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Yields files depth first: the files of a folder's subfolders come before the folder's
		/// own files.
		/// </summary>
		private static IEnumerable<string> IteratePath(string path)
		{
			foreach (string subDirectory in Directory.GetDirectories(path))
			{
				foreach (string file in IteratePath(subDirectory))
					yield return file;
			}
			foreach (string file in Directory.GetFiles(path))
				yield return file;
		}

		public static void CopyStream(Stream source, Stream target)
		{
			byte[] buffer = new byte[4096];
			// Reading starts at offset zero whatever the stream's current position.
			source.Seek(0L, SeekOrigin.Begin);
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				target.Write(buffer, 0, read);
		}
	}
}
