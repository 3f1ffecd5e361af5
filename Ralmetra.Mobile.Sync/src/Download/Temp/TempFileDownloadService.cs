using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using static Ralmetra.Mobile.Sync.Events.Downloads;

namespace Ralmetra.Mobile.Sync.Download.Temp;

/// <summary>
/// Fetches temp files (sample and temp covers) one at a time, in the order asked, into the temp
/// folder under the request's file name. A file is written beside its place first and moved in
/// when whole; a request for a file already waiting or written is dropped. A failed download is
/// logged and nothing is published for it.
/// </summary>
public class TempFileDownloadService : ITempFileDownloadService
{
    private readonly IPublicationFileService _fileService;
    private readonly ISubject<TempFileRequest> _requests = new Subject<TempFileRequest>();
    private readonly ISubject<TempFileResponse> _downloaded = new Subject<TempFileResponse>();
    private readonly HashSet<string> _waiting = new();

    private static readonly Lazy<HttpClient> Client = new(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.BookCover));

    public TempFileDownloadService(IContainer container)
    {
        _fileService = container.Resolve<IPublicationFileService>();

        _requests
            .Select(request => Observable.FromAsync(() => Download(request)))
            .Concat()
            .Subscribe();
    }

    public IObservable<TempFileResponse> DownloadedStream => _downloaded.AsObservable();

    public void Enqueue(TempFileRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        lock (_waiting)
        {
            if (!_waiting.Add(request.FileName))
            {
                return;
            }
        }

        _requests.OnNext(request);
    }

    private async Task Download(TempFileRequest request)
    {
        try
        {
            var path = _fileService.GetPathToTempFile(request.FileName);
            if (File.Exists(path))
            {
                return;
            }

            var partPath = path + ".part";
            using (var response = await Client.Value.GetAsync(request.DownloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                await using (var file = File.Create(partPath))
                {
                    await response.Content.CopyToAsync(file);
                }
            }

            File.Move(partPath, path, true);
            var downloaded = new TempFileResponse(request);
            _downloaded.OnNext(downloaded);
            TempFileDownloaded.Publish(downloaded);
        }
        catch (Exception e)
        {
            this.LogWarning($"{nameof(Download)} {request.DownloadUrl} failed", e);
        }
        finally
        {
            lock (_waiting)
            {
                _waiting.Remove(request.FileName);
            }
        }
    }
}
