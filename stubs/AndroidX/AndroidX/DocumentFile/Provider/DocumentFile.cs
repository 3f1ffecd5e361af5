// Stand-in for Xamarin.AndroidX.DocumentFile's AndroidX.DocumentFile.Provider.DocumentFile: a document
// tree over a plain folder of this machine. A tree uri is a file uri (or a bare path) naming the folder;
// every document's Uri is the file uri of its path, which the ContentResolver stand-in opens.
using System;
using System.IO;
using System.Linq;
using Android.Content;

namespace AndroidX.DocumentFile.Provider
{
	public partial class DocumentFile : Java.Lang.Object
	{
		readonly string _path;

		DocumentFile(string path)
		{
			_path = path;
		}

		/// <summary>The tree's root; a uri that names no folder of this machine gives a document with nothing in it.</summary>
		public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
		{
			if (treeUri == null)
			{
				throw new ArgumentNullException(nameof(treeUri));
			}

			string path = treeUri.Scheme == null ? treeUri.ToString()
				: treeUri.Scheme == "file" ? treeUri.Path
				: null;
			return new DocumentFile(path);
		}

		public Android.Net.Uri Uri => _path == null ? null : Android.Net.Uri.FromFile(new Java.IO.File(_path));

		public string Name => _path == null ? null : Path.GetFileName(_path.TrimEnd('/'));

		public bool IsDirectory => _path != null && Directory.Exists(_path);

		public bool IsFile => _path != null && File.Exists(_path);

		public bool Exists() => IsDirectory || IsFile;

		public bool CanWrite() => Exists();

		public long LastModified() => Exists() ? new DateTimeOffset(File.GetLastWriteTimeUtc(_path)).ToUnixTimeMilliseconds() : 0L;

		public DocumentFile[] ListFiles()
		{
			return IsDirectory
				? Directory.EnumerateFileSystemEntries(_path).Select(path => new DocumentFile(path)).ToArray()
				: new DocumentFile[0];
		}

		public DocumentFile FindFile(string displayName) => ListFiles().FirstOrDefault(file => displayName == file.Name);

		public DocumentFile CreateDirectory(string displayName)
		{
			if (!IsDirectory)
			{
				return null;
			}

			var path = Path.Combine(_path, displayName);
			Directory.CreateDirectory(path);
			return new DocumentFile(path);
		}

		/// <summary>Creates an empty file; the mime type gives no extension here, the name is taken as given.</summary>
		public DocumentFile CreateFile(string mimeType, string displayName)
		{
			if (!IsDirectory)
			{
				return null;
			}

			var path = Path.Combine(_path, displayName);
			using (File.Create(path)) { }
			return new DocumentFile(path);
		}

		/// <summary>Deletes the file, or the folder with all it holds.</summary>
		public bool Delete()
		{
			if (IsFile)
			{
				File.Delete(_path);
				return true;
			}

			if (IsDirectory)
			{
				Directory.Delete(_path, true);
				return true;
			}

			return false;
		}
	}
}
