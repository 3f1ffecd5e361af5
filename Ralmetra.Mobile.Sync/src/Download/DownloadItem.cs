using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// A file download of one publication, sample or chapter, known by its local id.
/// </summary>
public abstract class DownloadItem : IFileDownloadItem
{
    protected DownloadItem(Guid localId)
    {
        LocalId = localId;
    }

    public Guid LocalId { get; }

    public abstract Uri SourceUri { get; }

    public abstract string DestinationFileName { get; }

    public abstract object Clone();
}
