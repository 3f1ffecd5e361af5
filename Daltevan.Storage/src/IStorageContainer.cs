using System.Collections.Generic;
using System.IO;

namespace Daltevan.Storage
{
    /// <summary>
    /// Files and directories addressed by relative paths. Get* return null for a path that does
    /// not exist.
    /// </summary>
    public interface IStorageContainer
    {
        IStorageFile GetFile(string path);

        IStorageDirectory GetDirectory(string path);

        IEnumerable<IStorageFile> ListFiles(string path);

        IEnumerable<IStorageDirectory> ListDirectories(string path);

        IEnumerable<IStorageItem> ListAll(string path);

        IStorageDirectory CreateDirectory(string path);

        IStorageDirectory GetOrCreateDirectory(string path);

        void DeleteDirectory(string path);

        IStorageDirectory RenameDirectory(string oldPath, string newPath);

        void DeleteFile(string path);

        IStorageFile RenameFile(string oldPath, string newPath);

        IStorageFile CreateFile(string path);

        IStorageFile SaveStream(string path, Stream inputStream);

        bool FileExists(string path);

        bool DirectoryExists(string path);
    }
}
