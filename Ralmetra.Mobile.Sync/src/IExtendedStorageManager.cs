using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Interface for storage manager that also allows to copy and move files using streams
/// </summary>
public interface IExtendedStorageManager : IStorageManager
{
    void CopyFileWithStreams(string sourcePath, string destinationPath);

    /// <summary>
    /// Files are copied and moved through streams, not with a platform file move.
    /// </summary>
    void MoveFileWithStreams(string sourcePath, string destinationPath);

    void TryDeleteFile(string filePath);
}
