using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Sync.Download.Cover;

/// <summary>
/// The cover miniature of one Kindle publication (its local id), read from the cover address the
/// server gave and written to the publication's cover file; the download goes to the ".part" file
/// beside it first. Two items are equal when they stand for the same publication and address.
/// </summary>
public class KindleCoverDownloadItem : IFileDownloadItem
{
    public KindleCoverDownloadItem(Guid localId, Uri sourceUri, string destinationFileName)
    {
        LocalId = localId;
        SourceUri = sourceUri ?? throw new ArgumentNullException(nameof(sourceUri));
        DestinationFileName = destinationFileName ?? throw new ArgumentNullException(nameof(destinationFileName));
    }

    public Guid LocalId { get; }

    public Uri SourceUri { get; }

    public string DestinationFileName { get; }

    public string TempDestinationFileName => DestinationFileName + ".part";

    public object Clone() => new KindleCoverDownloadItem(LocalId, SourceUri, DestinationFileName);

    public override bool Equals(object obj) =>
        obj is KindleCoverDownloadItem other && other.LocalId == LocalId && Equals(other.SourceUri, SourceUri);

    public override int GetHashCode() => HashCode.Combine(LocalId, SourceUri);

    public override string ToString() => $"{nameof(LocalId)}: {LocalId}, {nameof(SourceUri)}: {SourceUri}";
}
