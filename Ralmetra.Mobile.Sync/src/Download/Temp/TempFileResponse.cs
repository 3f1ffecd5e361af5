namespace Ralmetra.Mobile.Sync.Download.Temp;

/// <summary>
/// A temp file request whose file has been written.
/// </summary>
public class TempFileResponse
{
    public TempFileResponse(TempFileRequest request)
    {
        Request = request;
    }

    public TempFileRequest Request { get; }

    public string DownloadUrl => Request.DownloadUrl;

    public string FileName => Request.FileName;
}
