// Stand-in for Mono.Android's Java.IO.File: a path on this machine.
using System;
using System.IO;
using System.Linq;

namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		public File(string pathname) { Path = pathname; }
		public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

		public static readonly string Separator = System.IO.Path.DirectorySeparatorChar.ToString();

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string CanonicalPath => AbsolutePath;
		public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
		public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
		public File ParentFile => Parent == null ? null : new File(Parent);
		public File AbsoluteFile => new File(AbsolutePath);

		public bool IsDirectory => Directory.Exists(Path);
		public bool IsFile => System.IO.File.Exists(Path);

		public bool Exists() => IsDirectory || IsFile;
		public bool CanRead() => Exists();
		public bool CanWrite() => Exists();
		public long Length() => IsFile ? new FileInfo(Path).Length : 0L;
		public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0L;

		public long FreeSpace => new DriveInfo(System.IO.Path.GetPathRoot(AbsolutePath)).AvailableFreeSpace;
		public long UsableSpace => FreeSpace;
		public long TotalSpace => new DriveInfo(System.IO.Path.GetPathRoot(AbsolutePath)).TotalSize;

		public bool Mkdir() { if (Exists()) return false; Directory.CreateDirectory(Path); return true; }
		public bool Mkdirs() => Mkdir();

		public bool CreateNewFile()
		{
			if (Exists()) return false;
			using (System.IO.File.Create(Path)) { }
			return true;
		}

		public bool Delete()
		{
			if (IsFile) { System.IO.File.Delete(Path); return true; }
			if (IsDirectory && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
			return false;
		}

		public bool RenameTo(File dest)
		{
			if (IsFile) { System.IO.File.Move(Path, dest.Path); return true; }
			if (IsDirectory) { Directory.Move(Path, dest.Path); return true; }
			return false;
		}

		public File[] ListFiles() => IsDirectory ? Directory.EnumerateFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;
		public string[] List() => IsDirectory ? Directory.EnumerateFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;

		public static File CreateTempFile(string prefix, string suffix) => CreateTempFile(prefix, suffix, null);

		public static File CreateTempFile(string prefix, string suffix, File directory)
		{
			var folder = directory?.Path ?? System.IO.Path.GetTempPath();
			var path = System.IO.Path.Combine(folder, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
			using (System.IO.File.Create(path)) { }
			return new File(path);
		}

		public override string ToString() => Path;
	}
}
