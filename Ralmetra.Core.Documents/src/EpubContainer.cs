/*
 * Opens an EPUB from an existing ZipFile, from a stream, or from a path that names either an
 * unpacked folder or an archive file. Each constructor first sets getFileStream and getFileSize
 * for its source and only then calls the base OpenEpub, which reads the whole book through those
 * delegates at once. The zip field is set only for archive sources, and its null or non-null value
 * decides how setupSizes gets sizes and whether Dispose closes an archive.
 */
using System;
using System.IO;
using Ionic.Zip;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Core.Documents
{
	public class EpubContainer : EpubDocument
	{
		public ZipContainer ZipFile { get; protected set; }
		public string Name{get; protected set;}
		public string FullPath{get; protected set;}
		public EpubContainer (string fullPath, string epubName, ZipFile zip) : base()
		{
			FullPath = fullPath;
			Name = epubName;
			ZipFile = this.zip = new ZipContainer (zip);
			getFileStream = file => {
				// A missing entry yields null, so OpenEpub can report which required file is
				// absent.
				if (!ZipFile.ZipFile.ContainsEntry (file))
					return null;
				return ZipFile.OpenInnerFile (file);
			};
			// Returns -1 for an entry not in the archive, the same marker the folder case uses.
			getFileSize = file => ZipFile.ZipFile.ContainsEntry (file) ? ZipFile.ZipFile [file].UncompressedSize : -1;
			OpenEpub();
		}

		public EpubContainer(string epubName, Stream s) : base()
		{
			try {
				Name = epubName;
				if (File.Exists (epubName)) {
					zip = ZipFile = new ZipContainer (s);
					getFileStream = (file) => ZipFile.OpenInnerFile (file);
					getFileSize = (file) => ZipFile.ZipFile [file].UncompressedSize;
				}
				else
					throw new FileNotFoundException (epubName + " not found");
			}
			catch (ZipException zex){
				// Logs, then rethrows, so OpenEpub is never reached for an unreadable archive.
				Log.Error ("could not read zip file: {0}", zex.Message);
				throw;
			}
			OpenEpub ();
		}

		public EpubContainer (string epubName) : base()
		{
			try {
				FullPath = epubName;
				Name = epubName;
				if (Directory.Exists (epubName)) {
					getFileStream = (file) =>
						new FileStream (resolveInFolder (epubName, file), FileMode.Open, FileAccess.Read);
					// -1 marks a file absent from the folder, as from the archive.
					getFileSize = file => {
						var info = new FileInfo (resolveInFolder (epubName, file));
						return info.Exists ? info.Length : -1;
					};
				} else if (File.Exists (epubName)) {
					zip = ZipFile = new ZipContainer (epubName);
					getFileStream = (file) => ZipFile.OpenInnerFile (file);
					getFileSize = (file) => ZipFile.ZipFile [file].UncompressedSize;
				} else
					throw new FileNotFoundException (epubName + " not found");
			}
			catch (ZipException zex){
				Log.Error ("could not read zip file: {0}", zex.Message);
				throw;
			}
			OpenEpub ();
		}

		/// <summary>
		/// Resolves file under folder and throws FileNotFoundException when the full path falls
		/// outside it, as "../x" would. Appending the separator to root keeps a sibling such as
		/// "books2" from passing the prefix check against "books".
		/// </summary>
		private static string resolveInFolder (string folder, string file)
		{
			string root = System.IO.Path.GetFullPath (folder);
			if (!root.EndsWith (System.IO.Path.DirectorySeparatorChar.ToString ()))
				root += System.IO.Path.DirectorySeparatorChar;
			string full = System.IO.Path.GetFullPath (System.IO.Path.Combine (folder, file));
			if (!full.StartsWith (root, StringComparison.Ordinal))
				throw new FileNotFoundException (file + " not found");
			return full;
		}
	}
}
