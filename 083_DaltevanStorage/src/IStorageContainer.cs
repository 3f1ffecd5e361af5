using System.Collections.Generic;
using System.IO;

namespace Daltevan.Storage
{
    /// <summary>Files and directories under one root; paths are relative to it.</summary>
    public interface IStorageContainer
    {
        /// <summary>The file, or null when there is none.</summary>
        IStorageFile GetFile(string path);
        /// <summary>The directory, or null when there is none.</summary>
        IStorageDirectory GetDirectory(string path);
        IEnumerable<IStorageFile> ListFiles(string path);
        IEnumerable<IStorageItem> ListAll(string path);
        IEnumerable<IStorageDirectory> ListDirectories(string path);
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
