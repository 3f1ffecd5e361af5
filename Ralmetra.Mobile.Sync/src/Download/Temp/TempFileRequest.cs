namespace Ralmetra.Mobile.Sync.Download.Temp;

/// <summary>
/// A file to fetch from DownloadUrl into FileName; RemoteId is set for temp covers.
/// </summary>
public class TempFileRequest
{
    private TempFileRequest(TempRequestKind kind, string downloadUrl, string fileName, long remoteId)
    {
        Kind = kind;
        DownloadUrl = downloadUrl;
        FileName = fileName;
        RemoteId = remoteId;
    }

    public static TempFileRequest AudioSampleCoverRequest(string downloadUrl, string fileName) =>
        new(TempRequestKind.AudioSampleCover, downloadUrl, fileName, 0);

    public static TempFileRequest TempCoverRequest(string downloadUrl, string fileName, long remoteId) =>
        new(TempRequestKind.TempCover, downloadUrl, fileName, remoteId);

    public TempRequestKind Kind { get; }

    public string DownloadUrl { get; }

    public string FileName { get; }

    public long RemoteId { get; }
}
