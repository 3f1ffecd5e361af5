using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle storage manager
/// </summary>
public interface IKindleExtendedStorageManager : IStorageManager
{
    /// <summary>
    /// Delete file if specific path
    /// </summary>
    void TryDeleteFile(string path);

    /// <summary>
    /// Try move file from source to destination.
    /// Warning! From system permission issues move between directory must be implement as copy and delete old file.
    /// To archive that we use input stream and output stream to copy file content.
    /// After finish original file is deleted.
    /// </summary>
    /// <param name="sourcePath">Path to source file</param>
    /// <param name="destinationPath">Path to destination</param>
    void MoveFileWithStreams(string sourcePath, string destinationPath);
}
