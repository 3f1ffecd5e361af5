using System.IO;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// IStorageManager on the local file system.
    /// </summary>
    public class StorageManager : IStorageManager
    {
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void DeleteFile(string path) => File.Delete(path);

        public bool FileExists(string path) => File.Exists(path);

        public long FileSize(string path) => new FileInfo(path).Length;

        public Stream OpenFileRead(string path) => File.OpenRead(path);

        /// <summary>
        /// Creates the file if missing; an existing file is not truncated.
        /// </summary>
        public Stream OpenFileWrite(string path) => File.OpenWrite(path);

        /// <summary>
        /// Free bytes of the drive holding the path, or of its folder when the path is a file.
        /// </summary>
        public long GetFreeSpace(string path)
        {
            var directory = Directory.Exists(path) ? path : Path.GetDirectoryName(Path.GetFullPath(path));
            return new DriveInfo(Path.GetFullPath(directory)).AvailableFreeSpace;
        }

        public void MoveFile(string srcPath, string destPath) => File.Move(srcPath, destPath);
    }
}
