using Daltevan.Storage;
using System;
using System.IO;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Access to a book's archive and to its cache files.
    /// </summary>
    public interface IBookData
    {
        /// <summary>
        /// Opens book data container
        /// </summary>
        /// <returns>Zip archive as an open file or null</returns>
        IStorageProvider OpenZip();

        /// <summary>
        /// Just the file name of the book data
        /// </summary>
        String FileName { get; }

        /// <summary>
        /// Version of the zip archive cache
        /// </summary>
        Int64 Version { get; }

        /// <summary>
        /// Opens a file within cache directory
        /// </summary>
        /// <param name="path">Relaive or absolute path</param>
        /// <returns>Open file or null</returns>
        Stream OpenReadStream(String path);

        /// <summary>
        /// Opens a file within cache directory for writing 
        /// </summary>
        /// <param name="path">Relaive or absolute path</param>
        /// <returns>Open file or null</returns>
        Stream OpenWriteStream(String path);

        /// <summary>
        /// Get a path to file within the same directory as this file
        /// </summary>
        /// <param name="fileName">Name of the file in the same directory, regardless of the actual path of book data</param>
        /// <returns>Path to file in the same directory</returns>
        String GetPathToFileInSameDir(String fileName);

        /// <summary>
        /// Gets size of all cached data
        /// </summary>
        /// <param name="suffix">File name's suffix that is used for cache files</param>
        /// <returns>Cache size</returns>
        Int64 GetCacheSize(String suffix);

        /// <summary>
        /// Clears all cache (that was explicitly created by the reader)
        /// </summary>
        /// <param name="suffix">File name's suffix that is used for cache files</param>
        void ClearCache(String suffix);
    }
}
