/*
 * Links an ebook version and an audiobook version into a synchrobook: each version is pointed at
 * the other, the audio content record is tied to the ebook and made its default, their bookshelf
 * collections are merged and a presentation mode is chosen. Server notifications arrive through
 * OnSynchrobookMerged once ListenToSynchrobooksMerged has subscribed, while
 * TryConnectEbookAndAudioContent and UpdateSynchrobookConnection serve direct calls. When another
 * audio already holds download progress for the ebook, conflict flags are written on the content
 * records instead of switching. UpdateToLatestPositionAndPresentationMode copies a newer audio
 * position onto the ebook through the stored audio mapping.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Mobile.AudioPlayer.Synchrobooks
{
    public class SynchrobooksService : ISynchrobooksService
    {
        /// <summary>
        /// Kept after construction because ListenToSynchrobooksMerged resolves its notification
        /// service and scheduler from it on first call.
        /// </summary>
        private readonly IContainer _container;
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly ILogService _logService;
        private readonly IAudioContentRepository _audioContentRepository;
        private readonly IAudioTocRepository _audioTocRepository;
        private readonly IBookDownloadService _bookDownloadService;
        /// <summary>
        /// Lock and flag together make ListenToSynchrobooksMerged subscribe at most once per
        /// instance.
        /// </summary>
        private readonly object _listenSync = new object();
        private volatile bool _isListening;
        private readonly IBookShelfService _bookShelfService;

        private string Tag
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Marks an audiobook with no stored last position in
        /// UpdateToLatestPositionAndPresentationMode.
        /// </summary>
        private const long EmptyPosition = -1L;

        public SynchrobooksService(IContainer container)
        {
            _container = container;
            _versionInfoRepository = _container.Resolve<IVersionInfoRepository>();
            _audioContentRepository = _container.Resolve<IAudioContentRepository>();
            _audioTocRepository = _container.Resolve<IAudioTocRepository>();
            _logService = _container.Resolve<ILogService>();
            _bookDownloadService = _container.Resolve<IBookDownloadService>();
            _bookShelfService = _container.Resolve<IBookShelfService>();
        }

        /// <summary>
        /// Handles a server merge notification by version ids; if either version is missing locally
        /// the notification is dropped without any change.
        /// </summary>
        private void OnSynchrobookMerged(SynchrobookNotification notification)
        {
            var audioVersionInfo = _versionInfoRepository.GetById(notification.AudioVersionId);
            var epubVersionInfo = _versionInfoRepository.GetById(notification.EpubVersionId);

            if (audioVersionInfo == null || epubVersionInfo == null)
            {
                return;
            }

            // Read before relinking, so it reflects the audio that was default for this ebook
            // before this merge.
            var audioDefaultContent = _audioContentRepository.GetDefaultAudioContentForEbook(epubVersionInfo.DocumentId);
            // Audiobook najpierw staje się synchrobookiem i dostaje nowego ebooka.
            audioVersionInfo.UpdateLinkedEbook(epubVersionInfo);
            _versionInfoRepository.Save(audioVersionInfo);

            // Upsert: an existing record is repointed to the ebook and marked non-default; a
            // missing one is created from both versions.
            var audioContentDto =
                _audioContentRepository.GetAudioContentDto(audioVersionInfo.DocumentId);

            if (audioContentDto != null)
            {
                audioContentDto.EbookId = epubVersionInfo.DocumentId;
                audioContentDto.IsDefault = false;
                _audioContentRepository.UpdateAudioContent(audioContentDto);
            }

            if (audioContentDto == null)
            {
                audioContentDto = _audioContentRepository.CreateAudioContentFromVersion(audioVersionInfo, epubVersionInfo);
            }

            // Jeśli ten audiobook został uznany za default dla tego epuba (a zatem staje się dostępnym), to należy sprawdzić toc'i
            if (audioDefaultContent == null || audioDefaultContent.AudioId == audioContentDto.AudioId)
            {
                // Reached when the ebook had no default audio or this audio already is it; the
                // ebook is requested for download only if some chapter of this audio has progress
                // and the ebook has no downloaded content.
                var audioTocs = _audioTocRepository.GetTocsForAudioBookId(audioVersionInfo.DocumentId);
                if (audioTocs.Any(x => x.DownloadProgress > 0) && !epubVersionInfo.HasDownloadedContent())
                {
                    _bookDownloadService.RequestBookDownload(epubVersionInfo.Id);
                }

                MergeSynchrobook(epubVersionInfo, audioVersionInfo, audioContentDto);
                return;
            }

            // Istnieje cola z audio, która normalnie chce być ucyznana za default. W tym przypadku dla switchowania
            var defaultAudioToc = _audioTocRepository.GetTocsForAudioBookId(audioDefaultContent.AudioId);
           
            // Another audio is default: switching is automatic only when its TOC is empty or no
            // entry has download progress.
            if (defaultAudioToc.IsEmpty() || 
                !defaultAudioToc.Any(x => x.DownloadProgress > 0))
            {
                MergeSynchrobook(epubVersionInfo, audioVersionInfo, audioContentDto);
                return;
            }

            // Otherwise both records are flagged and left unmerged: the current default gets the
            // conflict flag and the new content is marked as not yet notified, while the ebook's
            // own link is left unchanged.
            audioDefaultContent.SynchrobookConfilict = true;
            _audioContentRepository.UpdateAudioContent(audioDefaultContent);

            audioContentDto.UserWasNotified = false;
            _audioContentRepository.UpdateAudioContent(audioContentDto);
            //notyfikacja o połączeniu musi się odbyć po wybraniu w alercie o konflikcie.
        }

        /// <summary>
        /// Returns true when a link was written or the content record needed an upsert, and false
        /// on missing versions, a failed save or a conflict. forceNotification can be raised inside
        /// when an ebook that is not unlimited gets an unlimited audio.
        /// </summary>
        public bool TryConnectEbookAndAudioContent(long ebookDocumentId, long audioDocumentId,bool forceNotification=false)
        {
            var audioVersionInfo = _versionInfoRepository.GetByDocumentId(audioDocumentId);
            var epubVersionInfo = _versionInfoRepository.GetByDocumentId(ebookDocumentId);

            if (audioVersionInfo == null || epubVersionInfo == null)
            {
                return false;
            }

            bool mergePerformed = false;
            bool wasUpdateLinkedEbook = false;
            // The audio side is linked only when it has no ebook yet; wasUpdateLinkedEbook later
            // makes the merge ask for a notification.
            if (!audioVersionInfo.LinkedEbookVersionId.HasValue)
            {
                try
                {
                    audioVersionInfo.UpdateLinkedEbook(epubVersionInfo);
                    _versionInfoRepository.Save(audioVersionInfo);
                    mergePerformed = true;
                    wasUpdateLinkedEbook = true;
                }
                catch (Exception ex)
                {
                    _logService.Warning(Tag, string.Format("TryConnectEbookAndAudioContent ebookDocumentId:{0} audioDocumentId:{1} exception:{2}", ebookDocumentId, audioDocumentId, ex));
                    return false;
                }
            }

            if (!epubVersionInfo.LinkedAudiobookVersionId.HasValue)
            {
                try
                {
                    // A failure here returns false even though the audio side may already be saved
                    // with its new link.
                    if (!epubVersionInfo.LinkedAudiobookVersionId.HasValue && !epubVersionInfo.IsUnlimited && audioVersionInfo.IsUnlimited)
                    {
                        forceNotification = true;
                    }
                    epubVersionInfo.UpdateLinkedAudiobook(audioVersionInfo);
                    _versionInfoRepository.Save(epubVersionInfo);
                    mergePerformed = true;
                }
                catch (Exception ex)
                {
                    _logService.Warning(Tag, string.Format("TryConnectEbookAndAudioContent ebookDocumentId:{0} audioDocumentId:{1} exception:{2}", ebookDocumentId, audioDocumentId, ex));
                    return false;
                }
            }
            else if (epubVersionInfo.LinkedAudiobook.IsArtificialVoice && !audioVersionInfo.IsArtificialVoice)
            {
                // The ebook already links to an artificial-voice audio and the new one is not
                // artificial: replacement is automatic only if the current audio's TOC has no
                // download progress.
                var audioTocs = _audioTocRepository.GetTocsForAudioBookId(epubVersionInfo.LinkedAudiobook.DocumentId);
                if (audioTocs.IsEmpty() || !audioTocs.Any(x => x.DownloadProgress > 0))
                {
                    // Jeśli wszystkie toci z obecnego SB są puste, to automatyczna zmiana audioboka
                    // jest możliwa.
                    epubVersionInfo.UpdateLinkedAudiobook(audioVersionInfo);
                    _versionInfoRepository.Save(epubVersionInfo);
                    mergePerformed = true;
                }
                else
                {
                    // Conflict path: the current default content is flagged, the new content is
                    // upserted as non-default and not yet notified, and the call returns false
                    // without merging.
                    var currentAudioContent = _audioContentRepository.GetDefaultAudioContentForEbook(epubVersionInfo.DocumentId);
                    currentAudioContent.SynchrobookConfilict = true;
                    _audioContentRepository.UpdateAudioContent(currentAudioContent);

                    var newAudioContent = _audioContentRepository.GetAudioContentDto(audioVersionInfo.DocumentId);
                    if (newAudioContent != null)
                    {
                        newAudioContent.EbookId = epubVersionInfo.DocumentId;
                        newAudioContent.IsDefault = false;
                    }

                    if (newAudioContent == null)
                    {
                        newAudioContent = _audioContentRepository.CreateAudioContentFromVersion(audioVersionInfo,
                            epubVersionInfo);
                    }

                    newAudioContent.UserWasNotified = false;
                    _audioContentRepository.UpdateAudioContent(newAudioContent);
                    return false;
                }
            }

            // Nothing was linked, yet the content record may be missing or point to another ebook,
            // e.g. EbookId 7 when 9 is passed; that still counts as a merge so the upsert below
            // runs.
            if (!mergePerformed)
            {
                var audioContentDto = _audioContentRepository.GetAudioContentDto(audioDocumentId);
                if (audioContentDto == null || !audioContentDto.EbookId.HasValue || audioContentDto.EbookId != ebookDocumentId)
                {
                    // nie złączaliśmy na mocy logiki biznesowej, ale ta audiosynchrobooka pod przekazanym 
                    // ebookiem ma pustą wartość. Trzeba jakoś juz upsertować.
                    mergePerformed = true;
                }
            }

            // A forced notification alone also merges, but the return value stays mergePerformed,
            // so such a call merges and still returns false.
            if (mergePerformed || forceNotification)
            {
                var audioContent = _audioContentRepository.GetAudioContentDto(audioVersionInfo.DocumentId);
                if (audioContent != null)
                {
                    audioContent.EbookId = epubVersionInfo.DocumentId;
                    audioContent.IsDefault = false;
                    _audioContentRepository.UpdateAudioContent(audioContent);
                }

                if (audioContent == null)
                {
                    audioContent = _audioContentRepository.CreateAudioContentFromVersion(audioVersionInfo, epubVersionInfo);
                }

                // The ebook download is requested only when this audio has chapter progress and
                // the ebook content is not yet local.
                var audioTocs = _audioTocRepository.GetTocsForAudioBookId(audioVersionInfo.DocumentId);
                var audioHasProgress = audioTocs.Any(x => x.DownloadProgress > 0);
                if (!epubVersionInfo.HasDownloadedContent() && audioHasProgress)
                {
                    _bookDownloadService.RequestBookDownload(epubVersionInfo.Id);
                }

                // Notification is required when the audio side was newly linked or notification
                // was forced; MergeSynchrobook also drops it for artificial voice.
                MergeSynchrobook(epubVersionInfo, audioVersionInfo, audioContent, wasUpdateLinkedEbook || forceNotification);
            }

            return mergePerformed;
        }

        /// <summary>
        /// Order matters: the presentation mode is computed from both versions before the ebook is
        /// relinked and saved, then the content flag is written, the content made default and the
        /// collections merged by version id.
        /// </summary>
        private void MergeSynchrobook(IVersionInfo epub, IVersionInfo audio, AudioContentDto audioContentDto, bool requireNotification = true)
        {
            var presentationMode = GetLatestPresentationMode(epub, audio);
            epub.PresentationMode = presentationMode;
            epub.UpdateLinkedAudiobook(audio);
            _versionInfoRepository.Save(epub);

            audioContentDto.SynchrobookRequireNotification = !audio.IsArtificialVoice && requireNotification;
            _audioContentRepository.UpdateAudioContent(audioContentDto);

            _audioContentRepository.MakeAudioContentDefault(audioContentDto, false);

            MergeSynchrobookCollections(epub, audio);
        }

        private void MergeSynchrobookCollections(IVersionInfo epub, IVersionInfo audio)
        {
            _bookShelfService.MergeSynchrobookCollections(epub.Id, audio.Id);
        }

        /// <summary>
        /// A side counts only when it is not trashed and has a last position. Neither counts gives
        /// Ebook, only audio gives Audio, only ebook keeps its own mode or falls back to Ebook.
        /// Both count: ebook at 10:00 and audio at 10:05 gives Audio, and equal times also give
        /// Audio because the comparison is strict.
        /// </summary>
        private static PresentationMode GetLatestPresentationMode(IVersionInfo epub, IVersionInfo audio)
        {
            DateTime? epubPositionChange = !epub.IsTrashed && epub.LastAccessPosition.HasValue
                                ? epub.LastPositionModified
                                : null;

            DateTime? audioPositionChange = !audio.IsTrashed && audio.LastAccessPosition.HasValue
                                ? audio.LastPositionModified
                                : null;

            if (!epubPositionChange.HasValue &&
                !audioPositionChange.HasValue)
            {
                return PresentationMode.Ebook;
            }

            if (!epubPositionChange.HasValue)
            {
                return PresentationMode.Audio;
            }

            if (!audioPositionChange.HasValue)
            {
                return epub.PresentationMode.HasValue ? epub.PresentationMode.Value : PresentationMode.Ebook;
            }

            return epubPositionChange.Value > audioPositionChange.Value
                ? PresentationMode.Ebook
                : PresentationMode.Audio;
        }

        public void UpdateToLatestPositionAndPresentationMode(long ebookId, bool makeAudioDefault = false)
        {
            var ebook = _versionInfoRepository.GetById(ebookId);
            var audiobook = _versionInfoRepository.GetAudioVersionInfoForEbook(ebook);

            if (audiobook == null || ebook == null)
            {
                return;
            }

            // A missing LastAccess or modification time falls back to the default DateTime, so any
            // real timestamp on the other side is newer.
            var ebookLastModification = (ebook.LastAccess.HasValue ? ebook.LastPositionModified : null) ?? new DateTime();
            var audiobookLastModification = (audiobook.LastAccess.HasValue ? audiobook.LastPositionModified : null) ?? new DateTime();
            var audiobookPosition = audiobook.LastAccessPosition ?? EmptyPosition;

            // Position is copied only when the audio side is strictly newer and has a stored
            // position.
            if (audiobookLastModification > ebookLastModification && 
                (audiobookPosition != EmptyPosition))
            {
                try
                {
                    // Saved before the mapping step, so the mode persists even if mapping throws;
                    // a trashed audiobook still has its position mapped but sets Ebook mode.
                    ebook.PresentationMode = !audiobook.IsTrashed ? PresentationMode.Audio : PresentationMode.Ebook;
                    _versionInfoRepository.Save(ebook);

                    if (audiobook.AudioMappingIsStored)
                    {
                        // The mapping is disposed by the using block when the lookup ends,
                        // including when it throws.
                        using (var mapping = audiobook.OpenAudioMapping())
                        {
                            // The audio position is stored in the same packed form as ebook
                            // positions; its chapter index becomes the mp3 file index and its
                            // position the seconds offset.
                            var audioPosition = ConvertToAudioPosition(audiobookPosition);
                            var epubPosition = mapping.MapAudioToEpub(audioPosition.Mp3FileIndex, audioPosition.SecondsOffset);

                            // A null mapping result leaves the ebook position unchanged.
                            if (epubPosition != null)
                            {
                                // The mapped position is packed back into the ebook's form, and
                                // access and modification times are stamped with local now.
                                var mapedPosition = EpubPosition.encodeLastPos(epubPosition.chapterIndex, epubPosition.position);

                                ebook.LastAccessPosition = mapedPosition;
                                ebook.LastAccess = DateTime.Now;
                                ebook.LastModificationDate = DateTime.Now;
                                _versionInfoRepository.Save(ebook);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logService.Warning(Tag, string.Format("UpdateToLatestPosition ebookDocumentId:{0} audioDocumentId: {1} exception:{2}", ebook.DocumentId, audiobook.DocumentId, ex));
                }
            }

            // Relinking the content record and making it default happen only on request.
            if (!makeAudioDefault)
            {
                return;
            }

            // Unlike the other upserts, IsDefault is not cleared here, since
            // MakeAudioContentDefault follows.
            var audioContent = _audioContentRepository.GetAudioContentDto(audiobook.DocumentId);
            if (audioContent != null)
            {
                audioContent.EbookId = ebook.DocumentId;
                _audioContentRepository.UpdateAudioContent(audioContent);
            }

            if (audioContent == null)
            {
                audioContent = _audioContentRepository.CreateAudioContentFromVersion(audiobook, ebook);
            }

            audioContent.SynchrobookRequireNotification = !audiobook.IsArtificialVoice;
            _audioContentRepository.UpdateAudioContent(audioContent);

            _audioContentRepository.MakeAudioContentDefault(audioContent, false);

            MergeSynchrobookCollections(ebook, audiobook);
        }

        private AudioPosition ConvertToAudioPosition(long audioLastPosition)
        {
            var position = EpubPosition.decodePosition(audioLastPosition);
            // The chapter index is narrowed to int to serve as the mp3 file index.
            return new AudioPosition((int) position.chapterIndex, position.position);
        }

        /// <summary>
        /// A failure on the audio side logs and returns early; a failure on the ebook side is
        /// logged and the collections are still merged.
        /// </summary>
        public void UpdateSynchrobookConnection(long ebookDocumentId, long audioDocumentId)
        {
            var audioVersionInfo = _versionInfoRepository.GetByDocumentId(audioDocumentId);
            var epubVersionInfo = _versionInfoRepository.GetByDocumentId(ebookDocumentId);

            if (audioVersionInfo == null || epubVersionInfo == null)
            {
                return;
            }

            try
            {
                audioVersionInfo.UpdateLinkedEbook(epubVersionInfo);
                _versionInfoRepository.Save(audioVersionInfo);
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, string.Format("UpdateSynchrobookConnection ebookDocumentId:{0} audioDocumentId:{1} exception:{2}", ebookDocumentId, audioDocumentId, ex));
                return;
            }
 
            try
            {
                epubVersionInfo.UpdateLinkedAudiobook(audioVersionInfo);
                _versionInfoRepository.Save(epubVersionInfo);
            }
            catch (Exception ex)
            {
                _logService.Warning(Tag, string.Format("UpdateSynchrobookConnection ebookDocumentId:{0} audioDocumentId:{1} exception:{2}", ebookDocumentId, audioDocumentId, ex));
            }

            MergeSynchrobookCollections(epubVersionInfo, audioVersionInfo);
        }

        /// <summary>
        /// The first call subscribes for the life of the instance; later calls return at once.
        /// </summary>
        public void ListenToSynchrobooksMerged()
        {
            lock (_listenSync)
            {
                if (_isListening)
                {
                    return;
                }
                _isListening = true;

                // Resolved lazily here rather than in the constructor, so these services are
                // needed only once listening starts.
                var service = _container.Resolve<ISynchrobookNotificationService>();
                var scheduleProvider = _container.Resolve<IScheduleProvider>();
                service.SynchrobookMergedStream
                    .ObserveOn(scheduleProvider.TaskPool)
                    .Subscribe(OnSynchrobookMerged);
            }
        }

        /// <summary>
        /// Returns false when either version is missing or trashed; otherwise it requests the ebook
        /// download if its content is not local, then returns true.
        /// </summary>
        public bool ShouldShowSynchrobookCreatedMessage(long ebookDocumentId, long audioDocumentId)
        {
            var audioVersionInfo = _versionInfoRepository.GetByDocumentId(audioDocumentId);
            var epubVersionInfo = _versionInfoRepository.GetByDocumentId(ebookDocumentId);

            if (audioVersionInfo == null || epubVersionInfo == null)
            {
                return false;
            }

            if (audioVersionInfo.IsTrashed || epubVersionInfo.IsTrashed)
            {
                return false;
            }

            if (!epubVersionInfo.HasDownloadedContent())
            {
                _bookDownloadService.RequestBookDownload(epubVersionInfo.Id);
            }

            return true;
        }
    }
}
