/*
 * Resolves which image to show for a publication, an audio sample or a cover known only by remote
 * id. When the file is already on disk it returns a local cover. Otherwise it queues a background
 * download and returns the placeholder, or None for playback covers. All collaborators are
 * resolved once in the constructor and held in readonly fields, so calls share no other state.
 * Every local path goes through LocalCover, so each retrieval normalizes paths the same way for
 * the current platform. Import is the write path: it converts an image, moves it into place, then
 * records the default cover file name on the publication.
 */
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Temp;
using Ralmetra.Core.Utils.Client.Extensions;
using System;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Publication
{
    public class CoverService : ICoverService
    {
        private readonly IPublicationFileService _fileService;
        private readonly ICoverDownloadService _downloadService;
        private readonly ITempFileDownloadService _tempFileDownloadService;
        private readonly ICoverConverter _coverConverter;
        private readonly IExtendedStorageManager _storageManager;
        private readonly IRealmFactory _realmFactory;

        /// <summary>
        /// Resolution happens only here; later calls use the stored fields. A null container throws
        /// before any Resolve is attempted.
        /// </summary>
        public CoverService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _fileService = container.Resolve<IPublicationFileService>();
            _downloadService = container.Resolve<ICoverDownloadService>();
            _tempFileDownloadService = container.Resolve<ITempFileDownloadService>();
            _coverConverter = container.Resolve<ICoverConverter>();
            _storageManager = container.Resolve<IExtendedStorageManager>();
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        /// <summary>
        /// Static factory with the same null check as the constructor, exposing the result only
        /// through ICoverService.
        /// </summary>
        public static ICoverService Create(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            return new CoverService(container);
        }

        public PublicationCover RetrieveCover(IPublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // There are three outcomes. With no CoverUrl, the placeholder is returned without
            // touching disk. With a CoverUrl and the file present, the local cover is returned.
            // With the file absent, a miniature download is queued and the placeholder is
            // returned.
            return publication.CoverUrl.Match(
                coverUrl =>
                {
                    if (_fileService.CoverFileExists(publication))
                    {
                        return LocalCover(_fileService.GetCoverAbsolutePath(publication));
                    }

                    // This runs on every call that finds the file missing, so repeated calls
                    // before the file appears enqueue again.
                    _downloadService.EnqueueMiniature(publication);

                    return PublicationCover.PlaceHolder;
                },
                () => PublicationCover.PlaceHolder
            );
        }

        public PublicationCover RetrieveCover(IAudioSampleModel sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            if (_fileService.CoverFileExists(sample))
            {
                return LocalCover(_fileService.GetCoverAbsolutePath(sample));
            }

            // The request carries the sample's CoverUri as a string together with the target file
            // name derived from the sample.
            var filename = _fileService.GetCoverFileName(sample);
            _tempFileDownloadService.Enqueue(
                TempFileRequest.AudioSampleCoverRequest(
                    sample.CoverUri.ToString(),
                    filename));

            return PublicationCover.PlaceHolder;
        }

        /// <summary>
        /// Existence and target path depend only on remoteId. Once a temp file exists for an id,
        /// the coverUrl passed in is ignored, and two different URLs with the same id share one
        /// file.
        /// </summary>
        public PublicationCover RetrieveTempCover(long remoteId, Uri coverUrl)
        {
            if (coverUrl == null)
            {
                throw new ArgumentNullException(nameof(coverUrl));
            }

            if (_fileService.CoverTempFileExists(remoteId))
            {
                return LocalCover(_fileService.GetTempCoverAbsolutePath(remoteId));
            }

            var relativePath = _fileService.GetTempCoverFileName(remoteId);
            _tempFileDownloadService.Enqueue(TempFileRequest.TempCoverRequest(coverUrl.ToString(), relativePath, remoteId));

            return PublicationCover.PlaceHolder;
        }

        /// <summary>
        /// This method neither downloads nor routes through LocalCover. When the file service
        /// yields no path it returns None. Otherwise it wraps the path as a Local cover exactly as
        /// given, so no leading slashes are trimmed.
        /// </summary>
        public Option<PublicationCover> RetrieveSmallCover(IAudioSampleModel sample)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            var smallFile = _fileService.GetPathToSmallCover(sample);

            return smallFile.Map(PublicationCover.Local);
        }

        public Option<PublicationCover> RetrievePlaybackCover(IPublication publication)
        {
            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // Returns None both when there is no PlaybackCoverUrl and while the file is still
            // being fetched. Callers can therefore tell a real image apart from its absence,
            // rather than receiving the placeholder.
            return publication.PlaybackCoverUrl.Match(
                _ =>
                {
                    if (_fileService.PlaybackCoverFileExists(publication))
                    {
                        return Option.Some(LocalCover(_fileService.GetPlaybackCoverAbsolutePath(publication)));
                    }

                    _downloadService.EnqueuePlaybackCover(publication);

                    return Option.None<PublicationCover>();
                }, Option.None<PublicationCover>);
        }

        /// <summary>
        /// Only src and dest are validated; publicationId is used later without a check.
        /// </summary>
        public async Task Import(string src, string dest, Guid publicationId)
        {
            if (string.IsNullOrEmpty(src))
            {
                throw new ArgumentException("src cannot be null or empty!");
            }

            if (string.IsNullOrEmpty(dest))
            {
                throw new ArgumentException("dest cannot be null or empty!");
            }

            this.LogDebug("Import prepare to convert cover");
            // The converter's result is compared with src. An identical string means the source
            // file is moved as is; any other value names a new file to move.
            var convertedCoverFileName = await _coverConverter.Convert(src);

            if (convertedCoverFileName == src)
            {
                this.LogDebug("Import cover not converted, moving file to destination path");
                _storageManager.MoveFileWithStreams(src, dest);
            }
            else
            {
                this.LogDebug("Import cover converted, moving file to destination path");
                // After a conversion the converted file is moved to dest. The original src is then
                // deleted if it still exists, so only the converted copy remains.
                _storageManager.MoveFileWithStreams(convertedCoverFileName, dest);

                if (_storageManager.FileExists(src))
                {
                    _storageManager.DeleteFile(src);
                }
            }

            this.LogDebug("Import updating publication cover url");
            // The cover URL is set to Consts.DefaultCoverFileName whatever dest was named. If no
            // publication matches the id, nothing is updated and no error is raised.
            _realmFactory.UseRepository<IPublicationRepository>(pubRepo =>
            {
                var updatedPublication = pubRepo.GetPublicationById(publicationId);
                updatedPublication.MatchSome(pub =>
                {
                    pub.UpdateCoverUrl(Consts.DefaultCoverFileName);
                });
            });
        }

        private PublicationCover LocalCover(string filePath)
        {
            // On every platform but iOS, all leading slashes are removed. For example,
            // "/data/covers/a.jpg" becomes "data/covers/a.jpg" and "//x" becomes "x". On iOS the
            // path is kept unchanged.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                filePath = filePath.TrimStart('/');
            }

            return PublicationCover.Local(filePath);
        }
    }
}
