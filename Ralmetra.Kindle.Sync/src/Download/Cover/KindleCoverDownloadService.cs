using Optional;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Download.Cover;

/// <summary>
/// Queues the cover miniatures of Kindle publications: a publication with a cover address and no
/// cover file yet has its cover downloaded into the place the publication file service gives; a
/// cover already queued is not queued again. The download manager starts with the first request.
/// </summary>
public class KindleCoverDownloadService : IKindleCoverDownloadService
{
    private readonly IKindlePublicationFileService _publicationFileService;
    private readonly KindleCoversDownloadManager _downloadManager;

    public KindleCoverDownloadService(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));

        _publicationFileService = container.Resolve<IKindlePublicationFileService>();
        _downloadManager = new KindleCoversDownloadManager(container);
    }

    public void EnqueueMiniature(IKindlePublication publication)
    {
        if (publication == null) throw new ArgumentNullException(nameof(publication));

        publication.CoverUrl
            .Filter(_ => !_publicationFileService.CoverFileExists(publication))
            .MatchSome(coverUrl =>
            {
                if (!Uri.TryCreate(coverUrl, UriKind.Absolute, out var sourceUri))
                {
                    this.LogWarning($"{nameof(EnqueueMiniature)} invalid coverUrl={coverUrl}");
                    return;
                }

                var item = new KindleCoverDownloadItem(publication.LocalId, sourceUri, _publicationFileService.GetCoverAbsolutePath(publication));
                _downloadManager.Start();
                if (!_downloadManager.HasItemInQueue(item))
                {
                    _downloadManager.Enqueue(item);
                }
            });
    }

    /// <summary>
    /// Drops the queued covers and cancels the current one, returning once nothing is downloaded.
    /// </summary>
    public void StopDownload()
    {
        _downloadManager.ClearQueue();
        _downloadManager.WaitForEmptyQueue();
    }
}
