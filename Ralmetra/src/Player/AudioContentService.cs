using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Publications.Audio;
using Optional;
using Optional.Collections;
using Realms;

namespace Ralmetra.Player
{
    /// <summary>
    /// The player's access to an audiobook's audio: its chapter list (fetched from the server on
    /// first open), its audio-to-text mapping, its voices (lector versions) and chapter files.
    /// </summary>
    public class AudioContentService : IAudioContentService
    {
        private readonly IContainer _container;
        private readonly IRealmFactory _realmFactory;

        // Resolved when first used: the platform head registers the file service.
        private IAudioWebClient _audioWebClient => _container.Resolve<IAudioWebClient>();
        private IPublicationFileService _fileService => _container.Resolve<IPublicationFileService>();

        public AudioContentService(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public IObservable<Option<AudioContentInfo>> GetAudioContent(Guid publicationId)
        {
            return Observable.Start(() => WithPublication(publicationId, publication =>
                publication.IsAudio || VoicesForEbook(publication).Any()
                    ? Option.Some(AudioContentInfo.NoContentInfo())
                    : Option.None<AudioContentInfo>()));
        }

        public IObservable<Unit> OnSynchrobookMergedMessageShown(Guid audioVoiceId)
        {
            return Observable.Start(() => _realmFactory.WhenExists<IAudioVoice>(audioVoiceId, voice => voice.MarkAsNotified()));
        }

        public IObservable<Unit> OnSynchrobookConflictSolved(Guid audioVoiceId)
        {
            return Observable.Start(() => _realmFactory.WhenExists<IAudioVoice>(audioVoiceId, voice => voice.OnSynchrobookConflictResolved()));
        }

        public IObservable<Option<AudioContentInfo>> CheckIfLectorVersionIsAvailable(Guid audioVoiceId, Guid publicationId, bool considerUserNotified)
        {
            return Observable.Start(() => WithPublication(publicationId, publication =>
                VoicesForEbook(publication)
                    .FirstOrNone(voice => !voice.IsArtificial && voice.LocalId != audioVoiceId
                        && !(considerUserNotified && voice.UserWasNotified))
                    .Map(voice => AudioContentInfo.LectorUpdate(voice.LocalId, voice.AudiobookRemoteId))));
        }

        public void LectorUpdateWasPresentedToUser(AudioContentInfo contentInfo)
        {
            _realmFactory.WhenExists<IAudioVoice>(contentInfo.AudioVoiceId, voice => voice.OnUserWasNotified());
        }

        public IObservable<GenerateTtsResult> RequestTtsGeneration(long remoteId)
        {
            return Observable.Start(() => _audioWebClient.SendGenerateTtsRequest(remoteId));
        }

        public IObservable<Unit> MarkAudioAsUpdated(AudioContentInfo contentInfo)
        {
            return Observable.Start(() => _realmFactory.WhenExists<IAudioVoice>(contentInfo.AudioVoiceId, voice => voice.MarkAsUpdated()));
        }

        public IObservable<Unit> DownloadMapping(Guid audioId, Guid documentId)
        {
            return Observable.Defer(() =>
            {
                var stored = WithAudiobook(audioId, audiobook => _fileService.OpenAudioMapping(audiobook));
                return stored.Match(
                    audiobookMapping => audiobookMapping.Match(
                        mapping =>
                        {
                            mapping.Dispose();
                            return Observable.Return(Unit.Default);
                        },
                        () => _audioWebClient.DownloadMappingFile(audioId)),
                    () => Observable.Return(Unit.Default));
            });
        }

        /// <summary>
        /// The chapters stored for the audiobook; on first open they are fetched from the server
        /// (or the mapping) and stored first.
        /// </summary>
        public IObservable<IAudioListModel> CreateAudioList(Guid documentId, Guid audioId)
        {
            return Observable.Defer(() =>
            {
                var hasChapters = WithAudiobook(audioId, audiobook => audiobook.Chapters.Any()).ValueOr(false);
                var toc = hasChapters
                    ? Observable.Return(Unit.Default)
                    : _audioWebClient.RetrieveAndStoreAudioToc(audioId, documentId.SomeWhen(id => id != Guid.Empty));

                return toc.Select(_ => WithAudiobook(audioId, CreateAudioList)
                    .ValueOr(() => throw new InvalidOperationException($"audiobook {audioId} not found")));
            });
        }

        private IAudioListModel CreateAudioList(IAudiobook audiobook)
        {
            return new AudioListModel(audiobook.RemoteId, audiobook.RemoteId, _container.Resolve<IAudioDecoderService>())
            {
                Title = audiobook.Title,
                AudioFiles = audiobook.Chapters
                    .OrderBy(chapter => chapter.FileIndex)
                    .Select(chapter => new AudioFileModel
                    {
                        Number = chapter.FileIndex,
                        Title = chapter.Title,
                        LocalFilePath = chapter.LocalFilePath,
                        LengthInSeconds = chapter.TotalSeconds,
                        IsReadyToPlayback = chapter.IsDownloaded
                    })
                    .ToList()
            };
        }

        public IObservable<OptimizedAudioMeta> GetMappingFileForAudio(Guid audiobookId)
        {
            return GetMappingFileForAudioWithError(audiobookId)
                .Select(mapping => mapping.Match(meta => meta, ex => throw ex));
        }

        public IObservable<Option<OptimizedAudioMeta, Exception>> GetMappingFileForAudioWithError(Guid audiobookId)
        {
            return Observable.Defer(() =>
                {
                    if (!WithAudiobook(audiobookId, _ => true).HasValue)
                    {
                        return Observable.Return(Option.None<OptimizedAudioMeta, Exception>(
                            new InvalidOperationException($"audiobook {audiobookId} not found")));
                    }

                    return DownloadMapping(audiobookId, Guid.Empty)
                        .Select(_ => WithAudiobook(audiobookId, audiobook => _fileService.OpenAudioMapping(audiobook))
                            .Flatten()
                            .WithException<Exception>(new MissingMappingException()));
                })
                .Catch<Option<OptimizedAudioMeta, Exception>, Exception>(ex =>
                    Observable.Return(Option.None<OptimizedAudioMeta, Exception>(ex)));
        }

        public IObservable<AudioContentInfo> BuyAudio(AudioContentInfo contentInfo)
        {
            return Observable.Start(() =>
            {
                var remoteId = contentInfo?.AudiobookRemoteId ?? 0;
                var response = _container.Resolve<IBuyHandler>().StartTransaction(remoteId, false)
                    .Match(r => r, ex => throw ex);

                if (response.Status != BuyStatus.OK)
                {
                    throw new BuyAudioException(remoteId, response.Status);
                }

                return contentInfo;
            });
        }

        public IObservable<Unit> UpdateToLector(AudioContentInfo lector, bool isManualUpdate)
        {
            return Observable.Start(() => _realmFactory.UseRepository<IAudioVoiceRepository>(voices =>
                voices.MakeAudioVoiceDefault(lector.AudioVoiceId, isManualUpdate)));
        }

        public void RemoveAudioFile(Guid audioChapterId)
        {
            _realmFactory.WhenExists<IAudioChapter>(audioChapterId, chapter => _fileService.DeleteAudioFile(chapter));
        }

        public void MarkAudioChapterAsDeleted(Guid audioChapterId)
        {
            _realmFactory.WhenExists<IAudioChapter>(audioChapterId, chapter => chapter.MarkAsDeleted());
        }

        public void RestoreAudioChapterDownloadProgress(Guid audioChapterId)
        {
            _realmFactory.WhenExists<IAudioChapter>(audioChapterId, chapter => chapter.TryUpdateActualDownload());
        }

        public void ClearVoicesForEbook(long ebookRemoteId)
        {
            _realmFactory.UseRepository<IAudioVoiceRepository>(voices => voices.ClearVoicesForEbook(ebookRemoteId));
        }

        public IObservable<Option<Guid>> IsLectorUpdateAvailable(Guid documentId)
        {
            return Observable.Start(() => WithPublication(documentId, publication =>
                VoicesForEbook(publication)
                    .FirstOrNone(voice => !voice.IsArtificial && !voice.IsDefault)
                    .Map(voice => voice.LocalId)));
        }

        private IEnumerable<IAudioVoice> VoicesForEbook(IPublication publication)
        {
            return publication.IsEbook
                ? _realmFactory.UseRepository<IAudioVoiceRepository, List<IAudioVoice>>(voices => voices.AllAudioForEbook(publication.RemoteId).ToList())
                : Enumerable.Empty<IAudioVoice>();
        }

        private Option<T> WithPublication<T>(Guid publicationId, Func<IPublication, Option<T>> action)
        {
            Option<T> result = Option.None<T>();
            _realmFactory.WithRealm(realm =>
            {
                result = _realmFactory.GetRealmRepository<IPublicationRepository>(realm)
                    .GetPublicationById(publicationId)
                    .FlatMap(action);
            });
            return result;
        }

        private Option<T> WithAudiobook<T>(Guid audiobookId, Func<IAudiobook, T> action)
        {
            return WithPublication(audiobookId, publication => (publication as IAudiobook).SomeNotNull().Map(action));
        }
    }
}
