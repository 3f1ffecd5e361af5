/*
 * Provides book data for a single epub file whose path is checked at construction. The zip is read
 * from that path, and FileName reports the file's directory. The read and write stream methods
 * open their path arguments directly on the file system. Version is fixed at 1.
 */
using System;
using System.IO;
using Ionic.Zip;
using System.Runtime.CompilerServices;

namespace Ralmetra.Core.Epub.Reader
{
	/// <summary>Implementacja dla SimpleReadera.</summary>
	public class SimpleReaderBook : Container.IBookData
	{
	    private string path;
	    private Stream stream;
		/// <summary>Tworzy obiekt na podstawie pliku.</summary>
		public SimpleReaderBook(string file)
		{
			if (file == null) throw new ArgumentNullException("file");
			// Existence is checked only here. A file removed later fails only when it is opened.
			if (!File.Exists(file)) throw new FileNotFoundException(file);

            path = file;
		}

		/// <inheritdoc />
        public ZipFile OpenZip() { return stream == null ? ZipFile.Read(path) : ZipFile.Read(stream, false); }

        /// <inheritdoc />
        public string FileName { get { return stream == null ? Path.GetDirectoryName(path) : Directory.GetCurrentDirectory(); } }

        /// <inheritdoc />
        public long Version { get { return 1L; } }

        /// <inheritdoc />
        public Stream OpenReadStream(string path)
        {
            return File.OpenRead(path);
        }

        /// <inheritdoc />
        public Stream OpenWriteStream(string path)
        {
            // File.Create overwrites any existing file at that path.
            return File.Create(path);
        }

        /// <inheritdoc />
        public string GetPathToFileInSameDir(string fileName)
        {
            // The name is returned unchanged, so a relative name resolves against the process's
            // current directory.
            return fileName;
        }
	}
}
