using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Sync.Download.Cover;

/// <summary>
/// Interface for cover downloading service
/// </summary>
public interface IKindleCoverDownloadService
{
    /// <summary>
    /// Add miniature to queue
    /// </summary>
    /// <param name="publication">Publication</param>
    void EnqueueMiniature(IKindlePublication publication);

    /// <summary>
    /// Stop downloading
    /// </summary>
    void StopDownload();
}
