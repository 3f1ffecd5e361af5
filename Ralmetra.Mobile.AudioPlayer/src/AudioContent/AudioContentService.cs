/*
 * Resolves the audio content for a document from a local audio-content repository, a version-info
 * store and a web client, and exposes each operation as an IObservable. For an ebook it picks a
 * default audio version, seeding the repository from the web list when nothing suitable is stored.
 * For an audio document it makes sure a content record and a table of contents exist. Other
 * operations download mapping files, build the playable file list, delete downloaded files and
 * reset their TOC state, and handle narrator ("lector") updates by promoting one version to
 * default and deleting the others. Work runs on subscribe, and the Observable.Create bodies return
 * Disposable.Empty, so unsubscribing does not cancel work that has started.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Exceptions;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Daltevan.DownloadManager;


namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    /// <summary>
    /// Most operations are lazy: nothing is read or written until the returned observable is
    /// subscribed, and every new subscription repeats the reads and writes.
    /// </summary>
    public class AudioContentService : IAudioContentService
    {
        /// <summary>
        /// Besides supplying the dependencies below, the container is used on each call to resolve
        /// fresh IAudioContentInfo and IAudioListModel results and the synchrobook and playback
        /// services.
        /// </summary>
        private readonly IContainer _container;
        private readonly IAudioTocService _audioTocService;
        private readonly IAudioTocRepository _audioTocRepository;
        private readonly IAudioWebClient _audioWebClient;
        private readonly IAudioFileProvider _audioFileProvider;
        private readonly IStorageManager _storageManager;
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly IFileNotificationController _notificationController;
        private readonly IAudioContentRepository _audioContentRepository;

        /// <summary>
        /// All dependencies are resolved here in one pass, so each one must already be registered
        /// in the container when the service is constructed.
        /// </summary>
        public AudioContentService(IContainer container)
        {
            _container = container;
            _audioTocService = _container.Resolve<IAudioTocService>();
            _audioWebClient = _container.Resolve<IAudioWebClient>();
            _audioFileProvider = _container.Resolve<IAudioFileProvider>();
            _storageManager = _container.Resolve<IStorageManager>();
            _versionInfoRepository = _container.Resolve<IVersionInfoRepository>();
            _audioTocRepository = _container.Resolve<IAudioTocRepository>();
            _notificationController = _container.Resolve<IFileNotificationController>();
            _audioContentRepository = _container.Resolve<IAudioContentRepository>();
        }

        

        /// <summary>
        /// Ebooks go through default-version selection. Anything else is treated as an audio
        /// document whose own id is the audio id.
        /// </summary>
        public IObservable<IAudioContentInfo> GetAudioContent(IVersionInfo doc)
        {
            if (doc.IsEpub)
            {
                return LoadAudioContentForEpubDoc(doc);
            }
            return LoadAudioContentForAudioDoc(doc);
        }

        /// <summary>
        ///     Will check:
        ///     1. if default audio is in the local database.
        ///     2. If it's not, will check if previous version is available. If can not find anything, will download all versions.
        ///     Will create a list of all versions if needed and choose the best one. will set it as a default and
        ///     display all other versions in the list.
        ///     Default version is not null, it will be retrieved from dataBase.
        /// </summary>
        /// <param name="epub"></param>
        /// <returns></returns>
        private IObservable<IAudioContentInfo> LoadAudioContentForEpubDoc(IVersionInfo epub)
        {
            return Observable.Create<IAudioContentInfo>(obs =>
            {
                // A new result object is resolved on each subscription, so results are not shared
                // between subscribers.
                var result = _container.Resolve<IAudioContentInfo>();
                // A stored default is used as it is, and none of the web lookup below runs.
                var defaultAudio = _audioContentRepository.GetDefaultAudioContentForEbook(epub.DocumentId);
                var lectorInfo = _versionInfoRepository.GetAudioVersionInfoForEbook(epub);
                // A narrator version known only from version info is promoted to default (there is
                // no current default to demote), so the web list is not queried.
                if (defaultAudio == null && lectorInfo != null)
                    defaultAudio = CreateDefaultAudioContent(lectorInfo);


                // Only when neither the repository nor version info gives a default is the web
                // list fetched and stored locally.
                if (defaultAudio == null)
                {
                    var allAvailableAudio = _audioWebClient.ListAllAvailableAudio(epub.DocumentId).ToList();
                    // With no audio on the web, the result reports no content and AudioContentDto
                    // and Audio stay unset.
                    if (!allAvailableAudio.Any())
                    {
                        result.HasAvailableAudioContent = false;
                        obs.OnNext(result);

                        obs.OnCompleted();
                        return Disposable.Empty;
                    }

                    // Selection order: first non-artificial version, else the first that needs no
                    // generation, else the first entry. Example: [A artificial and needs
                    // generation, B artificial and ready] gives B.
                    var defaultVersion = allAvailableAudio.FirstOrDefault(v => !v.IsArtificial);
                    if (defaultVersion == null)
                    {
                        defaultVersion = allAvailableAudio.FirstOrDefault(v => !v.NeedsGeneration) ?? allAvailableAudio.First();
                    }

                    // The flag is set on the in-memory web item before the loop, so an insert or
                    // update below carries the default flag into the repository.
                    defaultVersion.IsDefault = true;

                    // Versions that still need generation are not stored, which is why the final
                    // default is re-read only when it is ready.
                    foreach (var v in allAvailableAudio.Where(x => !x.NeedsGeneration))
                    {
                        var audioContent = _audioContentRepository.GetAudioContentDto(v.AudioId);
                        if (audioContent == null)
                        {
                            _audioContentRepository.InsertAudioContent(v);
                        }
                        else
                        {
                            // The ebook link is overwritten from the web data. The default flag is
                            // only synced when that link exists.
                            audioContent.EbookId = v.EbookId;
                            if (audioContent.EbookId.HasValue)
                            {
                                audioContent.IsDefault = v.IsDefault;
                                if (audioContent.IsDefault)
                                {
                                    // When an existing record becomes default, its synchrobook
                                    // connection is moved to it and it is flagged so the merge
                                    // message can be shown, which OnSynchrobookMergedMessageShown
                                    // later clears.
                                    var synchrobookService = _container.Resolve<ISynchrobooksService>();
                                    synchrobookService.UpdateSynchrobookConnection(audioContent.EbookId.Value, audioContent.AudioId);
                                    audioContent.SynchrobookRequireNotification = true;
                                }
                            }
                            _audioContentRepository.UpdateAudioContent(audioContent);
                        }
                    }

                    // A default that needs generation was never stored, so the web object is used
                    // directly. Otherwise the stored record is read back so later updates act on
                    // the persisted row.
                    defaultAudio = defaultVersion.NeedsGeneration
                        ? defaultVersion
                        : _audioContentRepository.GetDefaultAudioContentForEbook(epub.DocumentId);
                }
                result.HasAvailableAudioContent = true;
                result.AudioContentDto = defaultAudio;
                // A default still awaiting generation gets no version info, so Audio is null in
                // that case.
                result.Audio = defaultAudio.NeedsGeneration
                    ? null
                    : _versionInfoRepository.GetByDocumentId(defaultAudio.AudioId);

                // The conflict flag is passed through so the caller can prompt, and
                // OnSynchrobookConflictSolved later clears it.
                result.HasSynchrobookConflict = defaultAudio.SynchrobookConfilict;

                obs.OnNext(result);

                obs.OnCompleted();

                return Disposable.Empty;
            });
        }


        private IObservable<IAudioContentInfo> LoadAudioContentForAudioDoc(IVersionInfo doc)
        {
            return Observable.Create<IAudioContentInfo>(obs =>
            {
                var result = _container.Resolve<IAudioContentInfo>();
                // The audio document's own id is the audio id. A record is created from the
                // version when none exists yet.
                var audioContentInfo = _audioContentRepository.GetAudioContentDto(doc.DocumentId);
                if (audioContentInfo == null)
                {
                    audioContentInfo = _audioContentRepository.CreateAudioContentFromVersion(doc);
                }
                result.HasAvailableAudioContent = true;
                result.AudioContentDto = audioContentInfo;

                // Unlike the ebook path, Audio is the document passed in, not a repository lookup.
                result.Audio = doc;

                // With no stored TOC, the result is emitted only after the web client emits, once
                // for each of its emissions. Its completion and errors reach the subscriber
                // through Subscribe(obs).
                var tocList = _audioTocRepository.GetTocsForAudioBookId(doc.DocumentId);

                if (!tocList.Any())
                {
                    _audioWebClient.RetrieveAndStoreAudioToc(doc.DocumentId)
                        .Select(_ => result)
                        .Subscribe(obs);

                    return Disposable.Empty;
                }

                // A TOC is already stored, so the result is emitted at once with no web call.
                obs.OnNext(result);

                obs.OnCompleted();

                return Disposable.Empty;
            });
        }


        /// <summary>
        /// The record returned by MakeAudioContentDefault replaces the created one, so callers get
        /// the repository's updated copy.
        /// </summary>
        private AudioContentDto CreateDefaultAudioContent(IVersionInfo doc)
        {
            var audioContentDto = _audioContentRepository.CreateAudioContentFromVersion(doc);
            audioContentDto = _audioContentRepository.MakeAudioContentDefault(audioContentDto);
            return audioContentDto;
        }
        


        #region audio

        /// <summary>
        /// The mapping is opened only after DownloadMapping signals. Since that observable never
        /// completes, this one emits once and never completes either. The linked ebook decides
        /// whether a download is needed.
        /// </summary>
        public IObservable<OptimizedAudioMeta> GetMappingFileForAudio(IVersionInfo audio)
        {
            return Observable.Create<OptimizedAudioMeta>(obs =>
            {
                DownloadMapping(audio, audio.LinkedEbook)
                    .Subscribe(_ => obs.OnNext(audio.OpenAudioMapping()));

                return Disposable.Empty;
            });
        }



        public IObservable<Unit> DownloadMapping(IVersionInfo audio, IVersionInfo document)
        {
            return Observable.Create<Unit>(obs =>
            {
                // A stored mapping is not fetched again, and only an ebook has one to fetch. This
                // emits once and never completes. Errors from the download are not forwarded.
                (audio.AudioMappingIsStored || document?.IsEpub != true ? Observable.Return(Unit.Default) : _audioWebClient.DownloadMappingFile(audio))
                    .Subscribe(_ => obs.OnNext(Unit.Default));

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// The list model is keyed by the ebook's Id when there is one, else by the audio's Id, and
        /// the audio's DocumentId is always passed as audioId.
        /// </summary>
        public IObservable<IAudioListModel> CreateAudioList(IVersionInfo epubInfo, IVersionInfo audioInfo)
        {
            return Observable.Create<IAudioListModel>(obs =>
            {
                var audioList = _container.Resolve<IAudioListModel>(new Parameter("id", (epubInfo ?? audioInfo).Id), new Parameter("audioId", audioInfo.DocumentId));
                // epubInfo may be null here, which is the audio-only case, and it is passed
                // through to DownloadMapping as the document.
                DownloadMapping(audioInfo, epubInfo)
                    .Subscribe(e =>
                    {
                        // TOC files are read only after the mapping step signals, so the list
                        // reflects whatever the download stored.
                        audioList.AudioFiles = _audioTocService.GetAudioTocFiles(audioInfo);

                        if (audioList.AudioFiles.Any())
                        {
                            obs.OnNext(audioList);
                        }
                        else
                        {
                            // An empty file list is an error rather than an empty emission, so
                            // subscribers must handle EmptyAudioTocException.
                            obs.OnError(new EmptyAudioTocException(
                                $"empty toc list for audio {audioInfo.DocumentId}"));
                        }
                    });

                return Disposable.Empty;
            });
        }

        public IObservable<AudioTocDto> RemoveAudioFile(AudioTocDto audioFile)
        {
            return Observable.Create<AudioTocDto>(obs =>
            {
                // Playback is stopped only when the removed file belongs to the current list and
                // its index matches the number of the file now loaded. Other files are removed
                // without touching playback.
                var playbackService = _container.Resolve<IRalmetraPlaybackService>();
                if (playbackService.CurrentAudioList != null)
                {
                    if (audioFile.AudioBookId == playbackService.CurrentAudioList.Id && audioFile.FileIndex == playbackService.CurrentAudioList.CurrentAudioFile.Number)
                        playbackService.Stop();
                }
                
                // The TOC row is reset and saved before the file is deleted, so a failed delete
                // still leaves the file marked as not downloaded.
                audioFile.DownloadProgress = 0;
                audioFile.IsDownloaded = false;

                _audioTocRepository.UpdateToc(audioFile);

                DeleteAudioFile(audioFile);

                // Listeners get two notifications, a download-state change with progress 0 and a
                // deletion, in that order.
                var notification = new AudioFileNotification(audioFile.AudioBookId, audioFile.FileIndex, 0,false,false);
                _notificationController.NotifyAudioFileDownloadChanges(notification);
                _notificationController.NotifyFileWasDeleted(notification);

                obs.OnNext(audioFile);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<IVersionInfo> BuyAudio(AudioContentDto audioContent)
        {
            // Passes straight to the web client, so purchase errors and emissions come from it
            // unchanged.
            return _audioWebClient.BuyAudioContent(audioContent);
        }


        public IObservable<IVersionInfo> DownloadAudioDocument(AudioContentDto audioContent)
        {
            // Each downloaded version triggers MarkAudioAsUpdated, which clears ForceManualUpdate.
            // The result selector drops the Unit and emits the version.
            return _audioWebClient.DownloadAudioDocument(audioContent)
                .SelectMany(version => MarkAudioAsUpdated(audioContent), (lhs, rhs) => lhs);
        }

        #endregion

        #region lectors

        public IObservable<IAudioContentInfo> CheckIfLectorVersionIsAvailable(AudioContentDto dto,
            IVersionInfo epub)
        {
            return Observable.Create<IAudioContentInfo>(obs =>
            {
                // The check time is saved before any branch, so it is recorded even when no
                // narrator version is found.
                dto.LastUpdateCheckDateTime = DateTime.Now;
                _audioContentRepository.UpdateAudioContent(dto);

                var result =  _container.Resolve<IAudioContentInfo>();
                // Without an ebook link there is nothing to search, so the result reports no
                // content.
                if (!dto.EbookId.HasValue)
                {
                    result.HasAvailableAudioContent = false;
                    obs.OnNext(result);
                    obs.OnCompleted();
                    return Disposable.Empty;
                }
                // Local records come first. A non-artificial record the user was already told
                // about makes the check report nothing, which stops repeated prompts.
                var lector =
                    _audioContentRepository.GetAllAudioForEbook(dto.EbookId.Value)
                        .ToList()
                        .FirstOrDefault(x => !x.IsArtificial);
                if (lector != null)
                {
                    if (lector.UserWasNotified)
                    {
                        result.HasAvailableAudioContent = false;
                        obs.OnNext(result);
                        obs.OnCompleted();
                        return Disposable.Empty;

                    }
                    result.HasAvailableAudioContent = true;
                    result.AudioContentDto = lector;
                    result.Audio = _versionInfoRepository.GetByDocumentId(lector.AudioId);
                    obs.OnNext(result);
                    obs.OnCompleted();
                    return Disposable.Empty;
                }

                // Next comes local version info. The created record is not made default here, and
                // that happens in UpdateToLector if the user accepts.
                var lectorVersion = _versionInfoRepository.GetLectorVersionInfoForEbook(epub);
                if (lectorVersion != null)
                {
                    lector = _audioContentRepository.CreateAudioContentFromVersion(lectorVersion);
                    result.HasAvailableAudioContent = true;
                    result.AudioContentDto = lector;
                    result.Audio = lectorVersion;
                    obs.OnNext(result);
                    obs.OnCompleted();
                    return Disposable.Empty;
                }

                // Last is the web list. A match is stored and read back so the result holds the
                // persisted record.
                lector =
                    _audioWebClient.ListAllAvailableAudio(dto.EbookId.Value)
                        .ToList()
                        .FirstOrDefault(x => !x.IsArtificial);
                if (lector == null)
                {
                    result.HasAvailableAudioContent = false;
                    obs.OnNext(result);
                    obs.OnCompleted();
                    return Disposable.Empty;
                }

                _audioContentRepository.InsertAudioContent(lector);
                lector = _audioContentRepository.GetAudioContentDto(lector.AudioId);
                result.HasAvailableAudioContent = true;
                result.AudioContentDto = lector;
                result.Audio = _versionInfoRepository.GetByDocumentId(lector.AudioId);
                obs.OnNext(result);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> LectorUpdateWasPresentedToUser(AudioContentDto lectorAudioContentDto)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Once saved, this flag makes CheckIfLectorVersionIsAvailable report no content
                // for this record.
                lectorAudioContentDto.UserWasNotified = true;
                _audioContentRepository.UpdateAudioContent(lectorAudioContentDto);

                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        #endregion

        #region delete

        private IObservable<Unit> DeleteAudioTableOfContent(IVersionInfo audio)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Every TOC entry for the audio is reset and saved, and its file is deleted only
                // if it exists, so missing files do not fail the pass.
                _audioTocRepository.GetTocsForAudioBookId(audio.DocumentId)
                    .ForEach(toc =>
                    {
                        toc.IsDownloaded = false;
                        toc.DownloadProgress = 0;
                        _audioTocRepository.UpdateToc(toc);

                        if (_storageManager.FileExists(_audioFileProvider.GetPathForAudioFile(audio, toc)))
                            _storageManager.DeleteFile(_audioFileProvider.GetPathForAudioFile(audio, toc));
                    });


                obs.OnNext(Unit.Default);
                obs.OnCompleted();

                return Disposable.Empty;
            });
        }


        private IObservable<Unit> DeleteAudioMapping(IVersionInfo audioInfo)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Clears the stored mapping, after which DownloadMapping will fetch it again for
                // an ebook.
                audioInfo.RemoveAudioMapping();

                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Overridable deletion of the path stored on the TOC entry, with no existence check,
        /// unlike DeleteAudioTableOfContent.
        /// </summary>
        protected virtual void DeleteAudioFile(AudioTocDto audioFile)
        {
            _storageManager.DeleteFile(audioFile.LocalFilePath);
        }

        /// <summary>
        /// Order matters: downloads are stopped first so no transfer rewrites a file while the TOC
        /// entries are reset and the files deleted, and the mapping is removed last. The download
        /// service comes from the static IoCContainer.Instance, not the injected container.
        /// </summary>
        public IObservable<Unit> DeleteAudioContent(IVersionInfo audio)
        {
            return
                IoCContainer.Instance.Resolve<IAudioFileDownloadService>()
                    .StopDownloadAudio(audio.DocumentId)
                    .SelectMany(_ => DeleteAudioTableOfContent(audio))
                    .SelectMany(_ => DeleteAudioMapping(audio));
        }

        #endregion 

        #region updates


        public IObservable<Unit> UpdateToLector(IAudioContentInfo lector)
        {
            // The async body lets each deletion be awaited in turn. Any exception, including one
            // from an awaited deletion, goes to OnError and not to the caller.
            return Observable.Create<Unit>(async obs =>
            {
                try
                {
                    // The current default is demoted here. Every other version of the ebook is
                    // deleted below, so only the narrator version is left as default.
                    lector.AudioContentDto = _audioContentRepository.MakeAudioContentDefault(lector.AudioContentDto);
                    // Without an ebook link only the default change is saved. No other versions
                    // are deleted and no synchrobook connection is changed.
                    if (lector.AudioContentDto.EbookId.HasValue)
                    {
                        var availableAudios = _audioContentRepository.GetAllAudioForEbook(lector.AudioContentDto.EbookId.Value).ToList();
                        foreach (var availableAudio in availableAudios.Where(x => !x.IsDefault))
                        {
                            // Non-default records with no version info are skipped and stay in the
                            // repository.
                            var version = _versionInfoRepository.GetByDocumentId(availableAudio.AudioId);
                            if (version != null)
                            {
                                await DeleteAudioContent(version);
                            }
                        }
                        // The synchrobook connection moves to the narrator version only after the
                        // others are deleted.
                        _container.Resolve<ISynchrobooksService>().UpdateSynchrobookConnection(lector.AudioContentDto.EbookId.Value, lector.AudioContentDto.AudioId);
                    }
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted(); 
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
                return Disposable.Empty;
            });
        }

        public IObservable<bool> IsUpdateAvailable(long epubId)
        {
            return Observable.Create<bool>(obs =>
            {
                try
                {
                    var availableAudios = _audioContentRepository.GetAllAudioForEbook(epubId);
                    // Emits true if any stored version for the ebook is non-artificial and not
                    // default, the same test GetAvailableAudioUpdate uses.
                    obs.OnNext(availableAudios.Any(IsUpdate()));
                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// An update is a non-artificial version that is not the current default. Example: default
        /// artificial A plus non-default narrated B gives B as the update.
        /// </summary>
        private static Func<AudioContentDto, bool> IsUpdate()
        {
            return x => !x.IsArtificial && !x.IsDefault;
        }

        public IObservable<AudioContentDto> GetAvailableAudioUpdate(long epubId)
        {
            return Observable.Create<AudioContentDto>(obs =>
            {
                try
                {
                    var availableAudios = _audioContentRepository.GetAllAudioForEbook(epubId);
                    // Emits null, not an empty sequence, when no update exists, so subscribers
                    // must check for null.
                    obs.OnNext(availableAudios.FirstOrDefault(IsUpdate()));
                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }

                return Disposable.Empty;
            });
        }

        public IObservable<Unit> MarkAudioAsUpdated(AudioContentDto audioContent)
        {
            return Observable.Create<Unit>(obs =>
            {
                // The flag is cleared on the object before the save, so the in-memory value stays
                // false even if the update throws.
                audioContent.ForceManualUpdate = false;
                try
                {
                    _audioContentRepository.UpdateAudioContent(audioContent);
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
                return Disposable.Empty;
            });
        }

        #endregion 
        public IObservable<GenerteTtsResult> RequestTtsGeneration(long documentId)
        {
            // Passes straight to the web client. Its result and errors are returned unchanged.
            return _audioWebClient.SendGenerateTtsRequest(documentId);
        }

        public IObservable<Unit> OnSynchrobookMergedMessageShown(AudioContentDto audioContent)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Cleared before the save, as in MarkAudioAsUpdated. This undoes the flag set when
                // a record became default in the ebook path.
                audioContent.SynchrobookRequireNotification = false;
                try
                {
                    _audioContentRepository.UpdateAudioContent(audioContent);
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> OnSynchrobookConflictSolved(AudioContentDto audioContent)
        {
            return Observable.Create<Unit>(obs =>
            {
                // Cleared before the save, so the in-memory object shows the conflict as solved
                // even when persisting fails.
                audioContent.SynchrobookConfilict = false;
                try
                {
                    _audioContentRepository.UpdateAudioContent(audioContent);
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                }
                catch (Exception ex)
                {
                    obs.OnError(ex);
                }
                return Disposable.Empty;
            });
        }
    }
}
