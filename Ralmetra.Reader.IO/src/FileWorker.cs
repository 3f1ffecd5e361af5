using System;
using System.IO;

namespace Ralmetra.Reader.IO
{
	/// <summary>
	/// File system access of the reader: paths inside a base folder (the temp, plugin or document
	/// folder) and plain file operations. Paths it returns are full paths.
	/// </summary>
	public static class FileWorker
	{
		public static readonly string sep = Path.DirectorySeparatorChar.ToString();

		public static string combinePaths(string first, string second)
		{
			return Path.Combine(first, second);
		}

		public static string GetAbsolutePath(string dir, string fileOrDir)
		{
			return Path.GetFullPath(Path.Combine(dir, fileOrDir));
		}

		/// <summary>
		/// Creates an empty file with a new unique name in dir.
		/// </summary>
		public static string createFile(string dir)
		{
			return createFile(dir, Guid.NewGuid().ToString("N"), false);
		}

		public static string createFile(string dir, string name)
		{
			return createFile(dir, name, true);
		}

		/// <summary>
		/// Creates the empty file dir/name (and dir); an existing file is emptied only when
		/// overwrite is set.
		/// </summary>
		public static string createFile(string dir, string name, bool overwrite)
		{
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			using (new FileStream(path, overwrite ? FileMode.Create : FileMode.OpenOrCreate)) { }
			return path;
		}

		public static FileStream createFileStream(string dir, string name)
		{
			Directory.CreateDirectory(dir);
			return new FileStream(Path.Combine(dir, name), FileMode.Create, FileAccess.ReadWrite);
		}

		/// <summary>
		/// Creates a directory with a new unique name in dir.
		/// </summary>
		public static string createDirectory(string dir)
		{
			string path = Path.Combine(dir, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		public static void createDirectory(string dir, string name)
		{
			Directory.CreateDirectory(Path.Combine(dir, name));
		}

		public static bool fileExists(string dir, string name)
		{
			return File.Exists(Path.Combine(dir, name));
		}

		public static bool dirExists(string dir, string name)
		{
			return Directory.Exists(Path.Combine(dir, name));
		}

		/// <summary>
		/// Removes the file or directory dir/name.
		/// </summary>
		public static void remove(string name, string dir)
		{
			string path = Path.Combine(dir, name);
			if (Directory.Exists(path))
				Directory.Delete(path, true);
			else if (File.Exists(path))
				File.Delete(path);
		}

		public static void removeAll(string dir)
		{
			removeAll(dir, false);
		}

		/// <summary>
		/// Empties dir; with ignoreExceptions an entry that cannot be removed is left in place.
		/// </summary>
		public static void removeAll(string dir, bool ignoreExceptions)
		{
			if (!Directory.Exists(dir)) return;
			foreach (string entry in Directory.GetFileSystemEntries(dir))
			{
				try
				{
					remove(Path.GetFileName(entry), dir);
				}
				catch (Exception)
				{
					if (!ignoreExceptions) throw;
				}
			}
		}

		/// <summary>
		/// Opens dir/name; create truncates or creates it for writing, otherwise it must exist.
		/// </summary>
		public static FileStream open(string name, string dir, bool create)
		{
			return new FileStream(Path.Combine(dir, name), create ? FileMode.Create : FileMode.Open, FileAccess.ReadWrite);
		}

		/// <summary>
		/// Copies length bytes from input to output, then closes output.
		/// </summary>
		public static void saveStream(Stream input, Stream output, uint length)
		{
			using (output)
			{
				byte[] buf = new byte[81920];
				long left = length;
				while (left > 0)
				{
					int read = input.Read(buf, 0, (int)Math.Min(buf.Length, left));
					if (read <= 0) throw new EndOfStreamException();
					output.Write(buf, 0, read);
					left -= read;
				}
			}
		}

		public static FileInfo[] listFiles(string dir, string pattern, bool recursive)
		{
			return new DirectoryInfo(dir).GetFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		public static bool Exists(string path) { return File.Exists(path); }
		public static bool DirectoryExists(string path) { return Directory.Exists(path); }
		public static void Delete(string path) { File.Delete(path); }
		public static void Move(string from, string to) { File.Move(from, to); }
		public static long GetFileLength(string path) { return new FileInfo(path).Length; }
		public static string[] GetFiles(string dir) { return Directory.GetFiles(dir); }
		public static Stream Open(string path, FileMode mode) { return new FileStream(path, mode); }
		public static Stream OpenRead(string path) { return File.OpenRead(path); }
		public static Stream OpenWrite(string path) { return File.OpenWrite(path); }
	}
}
