/*
 * Book source backed by either a file path or a caller's stream, and each constructor sets only
 * one of them. OpenZip wraps whichever is set in a ZipStorage over System.IO.Compression's
 * archive, and FileName gives the folder that sibling files resolve against.
 */
using System;
using System.IO;
using System.IO.Compression;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Core.Epub.Reader {
    public class SimpleReaderBook : IBookData
	{
		String		path;
        Stream      stream;

        /// <summary>
        /// The file's existence is checked here, but the archive is opened only when OpenZip is
        /// called.
        /// </summary>
        public SimpleReaderBook(String file)
		{
			if( file == null )
				throw new ArgumentNullException("file");

			if( !File.Exists( file ) )
                throw new System.IO.FileNotFoundException(file);

			path = file;
		}

        public SimpleReaderBook(Stream s)
		{
			if( s == null )
				throw new ArgumentNullException("s");

			stream = s;
		}

        public IStorageProvider OpenZip()
		{
            // The third ZipArchive argument is leaveOpen, so disposing the archive leaves the
            // caller's stream open.
            if( stream != null )
                return new ZipStorage(new ZipArchive(stream, ZipArchiveMode.Read, true), true, true);

            // Each call opens a new archive from the path.
            return new ZipStorage(ZipFile.OpenRead( path ), true, true);
		}

		#region IBookData Members

		public String FileName
		{
			get
			{
                // Yields the containing folder, not the file's name: "/books/a.epub" gives
                // "/books".
                if (stream == null)
                    return Path.GetDirectoryName(path);

                return Directory.GetCurrentDirectory();
			}
		}

		
		public long Version {
			get { return 1; }
		}

		#endregion

		/// <summary>
		/// The parameter hides the field, so this opens the given path, not the book itself.
		/// </summary>
		public Stream OpenReadStream( String path ) {
			return File.OpenRead( path );
		}

        public Stream OpenWriteStream( String path ) {
			return File.Create( path );
		}

        /// <summary>
        /// Returns the name combined with the book's folder, or with the current directory for
        /// stream-backed books.
        /// </summary>
        public String GetPathToFileInSameDir(String fileName)
        {
             return Path.Combine(FileName, fileName);
        }

		/// <summary>
		/// No cache is kept: the size is always 0, and clearing does nothing.
		/// </summary>
		public long GetCacheSize( string suffix ) {
			return 0;
		}

		public void ClearCache( string suffix ) {
		}
        
    }
}
