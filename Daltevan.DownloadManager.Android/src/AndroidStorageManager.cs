/*
 * Implements IStorageManager with System.IO calls for files and directories, and uses Java.IO.File
 * only to read free space. Each member is a thin wrapper, so missing paths and I/O errors come
 * back as the exceptions those calls throw.
 */
using System.IO;

namespace Daltevan.DownloadManager.Android
{
    public class AndroidStorageManager : IStorageManager
    {
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// For a recursive delete it first descends into each child directory, deleting it
        /// bottom-up, then deletes this one; a non-recursive delete of a non-empty directory
        /// throws.
        /// </summary>
        public void DeleteDirectory(string path, bool recursive)
        {
            var directoryInfo = new DirectoryInfo(path);

            if (recursive)
            {
                foreach (var childDirectoryInfo in directoryInfo.EnumerateDirectories())
                {
                    DeleteDirectory(childDirectoryInfo.FullName, recursive);
                }
            }

            directoryInfo.Delete(recursive);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public long FileSize(string path)
        {
            var fileInfo = new FileInfo(path);
            return fileInfo.Length;
        }

        public Stream OpenFileRead(string path)
        {
            return File.OpenRead(path);
        }

        /// <summary>
        /// File.OpenWrite opens or creates without truncating, so bytes beyond what is written stay
        /// in the file.
        /// </summary>
        public Stream OpenFileWrite(string path)
        {
            return File.OpenWrite(path);
        }

        /// <summary>
        /// A path that is not an existing directory, such as a file or a missing path, is swapped
        /// for its parent: "/data/dl/a.bin" is measured at "/data/dl".
        /// </summary>
        public long GetFreeSpace(string path)
        {
            var file = new Java.IO.File(path);

            if (!file.IsDirectory)
            {
                path = Path.GetDirectoryName(path);
                file = new Java.IO.File(path);
            }

            return file?.FreeSpace ?? 0;
        }

        public void MoveFile(string srcPath, string destPath)
        {
            File.Move(srcPath, destPath);
        }
    }
}
