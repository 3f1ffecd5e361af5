namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

/// <summary>
/// A request to download chapters of one audiobook. Requests with the same audiobook, chapter and
/// kind are equal, so a repeated request can be recognised.
/// </summary>
internal sealed record AudioDownloadRequest(Guid LocalId, int ChapterIndex, AudioDownloadRequestKind Kind)
{
    public static AudioDownloadRequest DownloadSingle(Guid localId, int chapterIndex) =>
        new(localId, chapterIndex, AudioDownloadRequestKind.DownloadSingle);

    public static AudioDownloadRequest DownloadFromIndex(Guid localId, int chapterIndex) =>
        new(localId, chapterIndex, AudioDownloadRequestKind.FromIndex);

    public static AudioDownloadRequest DownloadAll(Guid localId, int chapterIndex) =>
        new(localId, chapterIndex, AudioDownloadRequestKind.DownloadAll);
}
