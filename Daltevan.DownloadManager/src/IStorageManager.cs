using System.IO;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// The file operations a download manager and its users need.
    /// </summary>
    public interface IStorageManager
    {
        void CreateDirectory(string path);

        void DeleteDirectory(string path, bool recursive);

        bool DirectoryExists(string path);

        void DeleteFile(string path);

        bool FileExists(string path);

        long FileSize(string path);

        Stream OpenFileRead(string path);

        Stream OpenFileWrite(string path);

        long GetFreeSpace(string path);

        void MoveFile(string srcPath, string destPath);
    }
}
