/*
 * Picks the cover to show for a publication without waiting on a download. A publication with no
 * cover URL gets the placeholder. One with a URL gets its stored file when present; otherwise a
 * miniature download is queued and the placeholder is returned meanwhile. The three collaborators
 * are resolved from the container once, at construction.
 */
using System;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Publication
{
    public class KindleCoverService : IKindleCoverService
    {
        public KindleCoverService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _downloadService = container.Resolve<IKindleCoverDownloadService>();
            _fileService = container.Resolve<IKindlePublicationFileService>();
            _platformInfo = container.Resolve<IKindlePlatformInfo>();
        }

        public KindlePublicationCover RetrieveCover(IKindlePublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // Match runs the first lambda when CoverUrl holds a value and the second when it is
            // empty, so every path returns a non-null cover.
            return publication.CoverUrl.Match(coverUrl =>
            {
                if (_fileService.CoverFileExists(publication))
                {
                    return LocalCover(_fileService.GetCoverAbsolutePath(publication));
                }

                // Each call that misses the file enqueues again; once the file exists, the branch
                // above returns it instead.
                _downloadService.EnqueueMiniature(publication);

                return KindlePublicationCover.PlaceHolder;
            }, () => KindlePublicationCover.PlaceHolder);
        }

        private KindlePublicationCover LocalCover(string filePath)
        {
            if (_platformInfo.IsDroid)
            {
                // On Android every leading slash is removed, so "/data/c.jpg" becomes
                // "data/c.jpg".
                filePath = filePath.TrimStart('/');
            }
            return KindlePublicationCover.Local(filePath);
        }

        private readonly IKindleCoverDownloadService _downloadService;
        private readonly IKindlePublicationFileService _fileService;
        private readonly IKindlePlatformInfo _platformInfo;
    }
}
