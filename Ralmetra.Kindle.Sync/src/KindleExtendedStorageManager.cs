/*
 * Adds two file operations to the inherited StorageManager: a move that checks its arguments and
 * delegates to FileHelper, and a delete that does nothing when the file is absent.
 */
using System;
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common.Helpers;

namespace Ralmetra.Kindle.Sync
{
    public class KindleExtendedStorageManager : StorageManager, IKindleExtendedStorageManager
    {
        public void MoveFileWithStreams(string sourcePath, string destinationPath)
        {
            if (sourcePath == null)
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            if (destinationPath == null)
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            FileHelper.MoveFileWithStreams(sourcePath, destinationPath);
        }

        public void TryDeleteFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // The existence check turns a missing path into a silent no-op instead of a DeleteFile
            // call; a null path still throws.
            if (FileExists(filePath))
            {
                DeleteFile(filePath);
            }
        }
    }
}
