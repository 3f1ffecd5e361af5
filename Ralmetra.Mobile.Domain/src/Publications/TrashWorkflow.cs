/*
 * Moves publications to and from the trash in the local Realm database, and can request a shelf
 * and trash sync afterwards. Trashing first passes remote ids to RemovePublicationContent. The
 * publications it returns are then written through the write repository inside a Realm scope
 * opened by the factory. MarkAsTrashed sets the same flag on both halves of a synchrobook.
 * Restoring also merges a synchrobook's collections and can restore a linked TTS audiobook. Each
 * sync request comes after the database writes of its call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Collections;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Domain.Publications;

public class TrashWorkflow : ITrashWorkflow
{
    public TrashWorkflow(ILogService logService, IRealmFactory realmFactory,
        IRemoveFileWorkflow removeFileWorkflow, ICollectionService collectionService, ISyncRequestController syncRequestController,
        IPublicationNotificationController notificationController)
    {
        _logService = logService;
        _realmFactory = realmFactory;
        _removeFileWorkflow = removeFileWorkflow;
        _collectionService = collectionService;
        _syncRequestController = syncRequestController;
        _notificationController = notificationController;
        Tag = GetType().Name;
    }

    /// <summary>
    /// This is the log tag for _logService calls. GetType().Name gives the runtime type, so a
    /// subclass logs under its own name.
    /// </summary>
    protected string Tag { get; }

    /// <summary>
    /// The whole operation is timed by Benchmark. An unknown local id changes nothing in the
    /// database, but a sync is still requested when shouldSync is true. Content removal is keyed by
    /// the publication's remote id, with allFormats passed through.
    /// </summary>
    public void MoveToTrash(Guid publicationId, bool notify = true, bool shouldSync = true, bool allFormats = true)
    {
        this.Benchmark($"MoveToTrash {publicationId}", () =>
        {
            _realmFactory.WithRealm(realm =>
            {
                var writeRepo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);

                _realmFactory.GetById<IPublication>(realm, publicationId).MatchSome(publication =>
                {
                    var publicationsToRemove =
                        _removeFileWorkflow.RemovePublicationContent(publication.RemoteId.AsEnumerable(), allFormats).ToList();
                    writeRepo.MoveToTrash(publicationsToRemove, notify);
                });
            });

            if (shouldSync)
            {
                _syncRequestController.RequestSyncShelvesAndTrash();
            }
        });
    }

    public void MoveToTrash(long remoteId, bool handleBothPartsOfSynchrobook)
    {
        MoveToTrash(remoteId.AsEnumerable(), handleBothPartsOfSynchrobook);
    }

    /// <summary>
    /// Content removal runs before the Realm scope opens. ToList forces it to run once, and the
    /// list is then written with notify always true. The logged duration covers both the removal
    /// and the write.
    /// </summary>
    public void MoveToTrash(IEnumerable<long> remotePublicationIds, bool handleBothPartsOfSynchrobook, bool shouldSync = true)
    {
        var sw = Stopwatch.StartNew();
        _logService.Debug(Tag, $"{nameof(MoveToTrash)} started");
        var publicationsToRemove =
            _removeFileWorkflow.RemovePublicationContent(remotePublicationIds, handleBothPartsOfSynchrobook).ToList();

        _realmFactory.WithRealm(realm =>
        {
            var writeRepo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);
            writeRepo.MoveToTrash(publicationsToRemove, true);
            _logService.Debug(Tag, $"{nameof(MoveToTrash)} finished in {sw.ElapsedMilliseconds} ms");
        });

        if (shouldSync)
        {
            _syncRequestController.RequestSyncShelvesAndTrash();
        }
    }

    /// <summary>
    /// The pending download is stopped before the flag changes, even when the id turns out to be
    /// unknown and nothing is written.
    /// </summary>
    public void MarkAsTrashed(Guid publicationId, bool isTrashed)
    {
        _notificationController.StopDownloadRequest(publicationId);
        _realmFactory.WithRealm(realm =>
        {
            var repo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);

            var publicationOption = _realmFactory.GetById<IPublication>(realm, publicationId);
            if (!publicationOption.HasValue)
            {
                return;
            }

            var publication = publicationOption.ValueOrFailure();
            var publications = new List<IPublication> { publication };
            // For a synchrobook, the linked audiobook of an ebook or the linked ebook of an audio
            // publication is added, so both parts get the same trashed flag.
            if (publication.IsSynchrobook)
            {
                if (publication.IsEbook)
                {
                    var ebook = (IEbook)publication;
                    ebook.LinkedAudiobook.MatchSome(audiobook => publications.Add(audiobook));
                }

                if (publication.IsAudio)
                {
                    var audiobook = (IAudiobook)publication;
                    audiobook.LinkedEbook.MatchSome(ebook => publications.Add(ebook));
                }
            }

            repo.MarkAsTrashed(publications, isTrashed);
        });
    }

    public void RestoreFromTrash(long remoteId)
    {
        this.LogDebug($"{nameof(RestoreFromTrash)} {nameof(remoteId)}={remoteId}");
        RestoreFromTrash(remoteId.AsEnumerable(), true);
    }

    private readonly ICollectionService _collectionService;
    private readonly ISyncRequestController _syncRequestController;
    private readonly ILogService _logService;
    private readonly IRealmFactory _realmFactory;
    private readonly IRemoveFileWorkflow _removeFileWorkflow;
    private readonly IPublicationNotificationController _notificationController;

    /// <summary>
    /// A null sequence throws. An empty one returns without opening a Realm or requesting a sync.
    /// Unknown remote ids are skipped one by one.
    /// </summary>
    public void RestoreFromTrash(IEnumerable<long> remotePublicationIds, bool shouldSync = true)
    {
        if (remotePublicationIds == null)
        {
            throw new ArgumentNullException(nameof(remotePublicationIds));
        }

        var publicationIds = remotePublicationIds.ToList();
        if (publicationIds.IsEmpty())
        {
            return;
        }

        _realmFactory.WithRealm(realm =>
        {
            var writeRepo = _realmFactory.GetRealmRepository<IPublicationWriteRepository>(realm);
            var repo = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);

            foreach (var remoteId in publicationIds)
            {
                var publicationOption = repo.GetPublicationByRemoteId(remoteId);
                if (!publicationOption.HasValue)
                {
                    continue;
                }

                var publication = publicationOption.ValueOrFailure();

                // The publication is restored before pair handling, so it stays restored even when
                // its linked half cannot be resolved.
                writeRepo.RestoreFromTrash(publication);

                if (publication.IsSynchrobook)
                {
                    // The ebook is either the publication itself or the audio's linked ebook, and
                    // the audiobook is that ebook's link. If either is missing, collection merging
                    // is skipped for this id.
                    var ebookOption = publication.IsEbook
                        ? ((IEbook)publication).Some()
                        : ((IAudiobook)publication).LinkedEbook;
                    var audiobookOption = ebookOption.FlatMap(x => x.LinkedAudiobook);
                    if (!ebookOption.HasValue || !audiobookOption.HasValue)
                    {
                        continue;
                    }

                    var ebook = ebookOption.ValueOrFailure();
                    var audio = audiobookOption.ValueOrFailure();
                    _collectionService.MergeSynchrobookCollections(ebook.LocalId, audio.LocalId, shouldSync);
                    // Only when restoring from the ebook side is a linked TTS audiobook restored
                    // as well.
                    if (publication.IsEbook && audio.IsTts)
                    {
                        writeRepo.RestoreFromTrash(audio);
                    }
                }
            }

            // The sync request is made once, after all ids, while the Realm scope is still open.
            if (shouldSync)
            {
                _syncRequestController.RequestSyncShelvesAndTrash();
            }
        });
    }
}
