using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common.Helpers;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// IExtendedStorageManager on the local file system: copies and moves go through streams, so a
/// move works across volumes and replaces an existing destination.
/// </summary>
public class ExtendedStorageManager : StorageManager, IExtendedStorageManager
{
    public void CopyFileWithStreams(string sourcePath, string destinationPath) => FileHelper.CopyFileWithStreams(sourcePath, destinationPath);

    public void MoveFileWithStreams(string sourcePath, string destinationPath)
    {
        CopyFileWithStreams(sourcePath, destinationPath);
        DeleteFile(sourcePath);
    }

    /// <summary>
    /// A missing file or a failed delete is left as it is.
    /// </summary>
    public void TryDeleteFile(string filePath)
    {
        try
        {
            if (FileExists(filePath))
            {
                DeleteFile(filePath);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
