using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// The file of one publication for one Kindle, read from the address the server gave (UrlInfo).
/// Two items are equal when they stand for the same publication. A failed item may be tried again
/// twice (CanRetry).
/// </summary>
public class KindlePublicationDownloadItem : KindleDownloadItem
{
    public KindlePublicationDownloadItem(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber,
        string destinationFileName, UrlContentRef urlInfo)
        : base(publication.LocalId, kindleDeviceSerialNumber)
    {
        RemoteId = publication.RemoteId;
        PublicationTitle = publication.Title;
        DestinationFileName = destinationFileName;
        UrlInfo = urlInfo;
    }

    private KindlePublicationDownloadItem(KindlePublicationDownloadItem other)
        : base(other.LocalId, other.KindleDeviceSerialNumber)
    {
        RemoteId = other.RemoteId;
        PublicationTitle = other.PublicationTitle;
        DestinationFileName = other.DestinationFileName;
        UrlInfo = other.UrlInfo;
        RetryCount = other.RetryCount;
    }

    public long RemoteId { get; }

    public string PublicationTitle { get; }

    public UrlContentRef UrlInfo { get; }

    public override Uri SourceUri => new(UrlInfo.Url);

    public override string DestinationFileName { get; }

    public int RetryCount { get; private set; } = 2;

    public bool CanRetry => RetryCount >= 0;

    public void OnError() => RetryCount--;

    public override object Clone() => new KindlePublicationDownloadItem(this);

    public override bool Equals(object obj) =>
        obj is KindlePublicationDownloadItem other && other.GetType() == GetType() && other.LocalId == LocalId;

    public override int GetHashCode() => LocalId.GetHashCode();

    public override string ToString() =>
        $"{nameof(LocalId)}: {LocalId}, {nameof(RemoteId)}: {RemoteId}, {nameof(DestinationFileName)}: {DestinationFileName}";
}
