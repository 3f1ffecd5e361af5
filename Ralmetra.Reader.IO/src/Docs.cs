using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.IO
{
	/// <summary>
	/// A document version whose folder holds more than one EPUB file.
	/// </summary>
	public class MultipleEpubsException : Exception
	{
		public MultipleEpubsException(string[] epubNames)
			: base(epubNames.Length + " epub files")
		{
			EpubNames = epubNames;
		}

		public string[] EpubNames { get; private set; }
	}

	/// <summary>
	/// Files of downloaded documents: each version has its folder (its FileName) in the document
	/// folder.
	/// </summary>
	public static class Docs
	{
		/// <summary>
		/// The name of the version's EPUB file; several throw MultipleEpubsException with all names.
		/// </summary>
		public static string getEpubFileName(VersionInfo ver)
		{
			string dir = FileWorker.combinePaths(Config.Instance.DocumentFolder, ver.FileName);
			string[] names = Directory.GetFiles(dir, "*.epub").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			if (names.Length == 0)
				throw new FileNotFoundException("no epub file in " + dir);
			if (names.Length > 1)
				throw new MultipleEpubsException(names);
			return names[0];
		}

		/// <summary>
		/// Full path of the version's file with the extension ext (the first by name when there are several).
		/// </summary>
		public static string getContentPath(VersionInfo ver, string ext)
		{
			string dir = FileWorker.combinePaths(Config.Instance.DocumentFolder, ver.FileName);
			string[] paths = Directory.GetFiles(dir, "*." + ext).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			if (paths.Length == 0)
				throw new FileNotFoundException("no " + ext + " file in " + dir);
			return paths[0];
		}

		/// <summary>
		/// Opens the zip file at path (the version's content) for reading, decrypted with key when
		/// the version has a DRM key.
		/// </summary>
		public static IStorageProvider openZip(string path, EncryptionKey key, VersionInfo ver)
		{
			Stream stream = FileWorker.OpenRead(path);
			if (key != null && key.iv != null && key.key != null)
			{
				var decrypting = new DecryptingStream(key);
				decrypting.open(stream);
				stream = decrypting;
			}
			return new ZipStorage(new ZipArchive(stream), true, true);
		}

		/// <summary>
		/// Creates a new version folder in the document folder; returns its name (a VersionInfo's FileName).
		/// </summary>
		public static string createDirectory()
		{
			return Path.GetFileName(FileWorker.createDirectory(Config.Instance.DocumentFolder));
		}

		/// <summary>
		/// Full path of fileName in the version folder dir.
		/// </summary>
		public static string GetContentAbsolutePath(string dir, string fileName)
		{
			return FileWorker.GetAbsolutePath(FileWorker.combinePaths(Config.Instance.DocumentFolder, dir), fileName);
		}

		/// <summary>
		/// Whether name exists in the version folder dir; with no dir, name is a full path.
		/// </summary>
		public static bool fileExists(string dir, string name)
		{
			return dir == null ? FileWorker.Exists(name) : FileWorker.fileExists(FileWorker.combinePaths(Config.Instance.DocumentFolder, dir), name);
		}

		/// <summary>
		/// Removes the version folder dir with its files.
		/// </summary>
		public static void remove(string dir)
		{
			FileWorker.remove(dir, Config.Instance.DocumentFolder);
		}

		/// <summary>
		/// Whether the content's file is in its version folder.
		/// </summary>
		public static bool Exists(ContentInfo content)
		{
			return fileExists(content.Version.FileName, content.Filename);
		}

		/// <summary>
		/// Deletes the content's file from its version folder.
		/// </summary>
		public static void Delete(ContentInfo content)
		{
			FileWorker.Delete(GetContentAbsolutePath(content.Version.FileName, content.Filename));
		}

		/// <summary>
		/// Writes length bytes of input to dest (appended when append is set), telling progress of each
		/// chunk; a true answer of progress stops the write. With commit the file is flushed to the disk.
		/// </summary>
		public static void saveDocument(string dest, Stream input, uint length, StreamSaveProgress progress, bool append, bool commit)
		{
			using (var output = new FileStream(dest, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
			{
				try
				{
					if (progress.OnWriteStarted((int)output.Length))
						return;
					byte[] buf = new byte[81920];
					long left = length;
					while (left > 0)
					{
						int read = input.Read(buf, 0, (int)Math.Min(buf.Length, left));
						if (read <= 0) throw new EndOfStreamException();
						output.Write(buf, 0, read);
						left -= read;
						if (progress.OnBytesWritten(read))
							return;
					}
					progress.OnWriteEnded();
					if (commit)
					{
						output.Flush(true);
						progress.OnSaveCommited();
					}
				}
				catch (Exception e)
				{
					progress.OnWriteFailure(e);
					throw;
				}
			}
		}
	}
}
