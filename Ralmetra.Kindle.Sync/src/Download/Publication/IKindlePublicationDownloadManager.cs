namespace Ralmetra.Kindle.Sync.Download.Publication;

/// <summary>
/// The download manager of Kindle publication files.
/// </summary>
public interface IKindlePublicationDownloadManager : IKindleReactiveDownloadManager<KindlePublicationDownloadItem>
{
}
