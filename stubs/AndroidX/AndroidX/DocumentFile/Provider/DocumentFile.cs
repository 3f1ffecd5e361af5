// Stand-in for Xamarin.AndroidX.DocumentFile's AndroidX.DocumentFile.Provider.DocumentFile: a
// document of the external storage provider under a tree URI, which is a file or folder of a storage
// volume's folder (see Mono.Android's DocumentsContract); a file uri or a bare path names a folder
// of this machine directly.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace AndroidX.DocumentFile.Provider
{
	public partial class DocumentFile : Java.Lang.Object
	{
		readonly string _path;

		DocumentFile(DocumentFile parent, Uri uri, string path)
		{
			ParentFile = parent;
			Uri = uri;
			_path = path;
		}

		public static DocumentFile FromTreeUri(Context context, Uri treeUri)
		{
			if (treeUri == null)
			{
				throw new ArgumentNullException(nameof(treeUri));
			}

			if (treeUri.Scheme == null || treeUri.Scheme == "file")
			{
				return FromFile(new Java.IO.File(treeUri.Scheme == null ? treeUri.ToString() : treeUri.Path));
			}

			var documentId = DocumentsContract.GetTreeDocumentId(treeUri);
			try
			{
				documentId = DocumentsContract.GetDocumentId(treeUri);
			}
			catch (Java.Lang.IllegalArgumentException)
			{
				// a tree URI without a document names the tree's own document
			}

			var uri = DocumentsContract.BuildDocumentUriUsingTree(treeUri, documentId);
			return new DocumentFile(null, uri, ContentResolver.PathOf(uri));
		}

		public static DocumentFile FromFile(Java.IO.File file) => new DocumentFile(null, Uri.FromFile(file), file.AbsolutePath);

		public Uri Uri { get; }
		public DocumentFile ParentFile { get; }
		public string Name => _path == null ? null : Path.GetFileName(_path.TrimEnd('/', '\\'));
		public bool IsDirectory => _path != null && Directory.Exists(_path);
		public bool IsFile => _path != null && File.Exists(_path);
		public string Type => IsDirectory ? null : "application/octet-stream";
		public bool IsVirtual => false;

		public bool Exists() => IsDirectory || IsFile;
		public bool CanRead() => Exists();
		public bool CanWrite() => Exists();
		public long Length() => IsFile ? new FileInfo(_path).Length : 0L;
		public long LastModified() => Exists() ? new DateTimeOffset(File.GetLastWriteTimeUtc(_path)).ToUnixTimeMilliseconds() : 0L;

		public DocumentFile[] ListFiles()
			=> IsDirectory
				? Directory.EnumerateFileSystemEntries(_path).OrderBy(p => p, StringComparer.Ordinal).Select(Child).ToArray()
				: Array.Empty<DocumentFile>();

		public DocumentFile FindFile(string displayName) => ListFiles().FirstOrDefault(file => file.Name == displayName);

		public DocumentFile CreateDirectory(string displayName)
		{
			if (!IsDirectory)
			{
				return null;
			}

			var path = FreeName(displayName);
			Directory.CreateDirectory(path);
			return Child(path);
		}

		public DocumentFile CreateFile(string mimeType, string displayName)
		{
			if (!IsDirectory)
			{
				return null;
			}

			var path = FreeName(displayName);
			using (File.Create(path)) { }
			return Child(path);
		}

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

		public bool RenameTo(string displayName)
		{
			var target = Path.Combine(Path.GetDirectoryName(_path), displayName);
			if (IsFile) { File.Move(_path, target); return true; }
			if (IsDirectory) { Directory.Move(_path, target); return true; }
			return false;
		}

		/// <summary>As the storage provider does, a taken name gets " (1)", " (2)"... before its extension.</summary>
		string FreeName(string displayName)
		{
			var path = Path.Combine(_path, displayName);
			var stem = Path.GetFileNameWithoutExtension(displayName);
			var extension = Path.GetExtension(displayName);
			for (var i = 1; File.Exists(path) || Directory.Exists(path); i++)
			{
				path = Path.Combine(_path, $"{stem} ({i}){extension}");
			}

			return path;
		}

		DocumentFile Child(string path)
		{
			if (Uri.Scheme == "file")
			{
				return new DocumentFile(this, Uri.FromFile(new Java.IO.File(path)), path);
			}

			var documentId = DocumentsContract.GetDocumentId(Uri);
			var childId = documentId.EndsWith(":", StringComparison.Ordinal)
				? documentId + Path.GetFileName(path)
				: documentId + "/" + Path.GetFileName(path);
			return new DocumentFile(this, DocumentsContract.BuildDocumentUriUsingTree(Uri, childId), path);
		}
	}
}
