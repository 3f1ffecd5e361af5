/*
 * Persists and queries publications (ebooks, audiobooks and TTS audiobooks) in a Realm database,
 * together with their contents, keys, removal data, shelves, audio items, voices and presentation
 * formats. Changes go through the base class's Write, while queries read Realm.All directly; some
 * filters run in memory after ToList or per object, because they use computed members. Deleting a
 * publication cascades to its dependent objects and can recurse into a linked TTS audiobook. Trash
 * changes raise a notification through the injected controller after the write. The sync methods
 * match incoming server data to local publications by remote id and return the local ids they
 * touched.
 */
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Shelves;
using Optional;
using Optional.Collections;
using Optional.Linq;
using Optional.Unsafe;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Db.Publications
{
    internal class PublicationRepository : BasePublicationRepository, IPublicationRepository, IPublicationSyncRepository, IPublicationWriteRepository, IPublicationMigrationRepository, IPublicationReactiveRepository, IPublicationRemoveRepository
    {
        #region Fields

        /// <summary>
        /// Used only by UpdateVersion, which applies server sync data to existing publications.
        /// </summary>
        private readonly IPublicationFactory _publicationFactory;
        /// <summary>
        /// Receives TrashesChanges calls after the trash state of publications changes.
        /// </summary>
        private readonly IPublicationNotificationController _notificationController;

        #endregion Fields

        #region Constructors

        public PublicationRepository(Realm realm, IPublicationFactory publicationFactory,
        IPublicationNotificationController notificationController) : base(realm)
        {
            _publicationFactory = publicationFactory;
            _notificationController = notificationController;
        }

        #endregion Constructors

        #region Publication 

        /// <summary>
        /// Adds a new Publication with only its title set and returns that instance, now managed by
        /// the Realm.
        /// </summary>
        public IPublication CreatePublication(string title)
        {
            var publication = new Publication { Title = title };
            Write(() => Realm.Add(publication));
            return publication;
        }

        /// <summary>
        /// The cast requires the concrete Publication type; the new content is linked to it through
        /// PublicationValue.
        /// </summary>
        public IPublicationContent CreatePublicationContent(IPublication publication)
        {
            var publicationContent = new PublicationContent { PublicationValue = (Publication)publication };

            Write(() => Realm.Add(publicationContent));

            return publicationContent;
        }

        /// <summary>
        /// Defaults canDeleteTts to true, so a linked TTS audiobook is deleted along with its
        /// ebook.
        /// </summary>
        public void DeletePublication(IPublication publication) => DeletePublication(publication, true);

        /// <summary>
        /// With canDeleteTts false, an ebook's TTS audiobook is only unlinked and kept (it is
        /// removed as its own entry).
        /// </summary>
        public void DeletePublication(IPublication publication, bool canDeleteTts)
        {
            // A null argument throws before any Realm access.
            if (publication == null)
                throw new ArgumentNullException(nameof(publication));

            var publicationObj = (Publication)publication;

            // An object that was already removed from the Realm, for example as the TTS dependency
            // of an ebook deleted earlier, is no longer valid, so the method logs and returns
            // without writing.
            if (!publicationObj.IsValid)
            {
                this.LogWarning($"{nameof(DeletePublication)} Publication removed earlier as a dependency");
                return;
            }

            this.LogDebug($"{nameof(DeletePublication)} RemoteId: {publication.RemoteId}");

            Write(() =>
            {
                // A publication that is both ebook and audio gets both kinds of cleanup, with
                // ebook data first.
                if (publication.IsEbook)
                {
                    DeleteEbookSpecificData(publicationObj, canDeleteTts);
                }

                if (publication.IsAudio)
                {
                    DeleteAudiobookSpecificData(publicationObj);
                }

                // Removes the child collections before the publication itself, so that no
                // fragments, time stats or contents stay behind without a parent.
                Realm.RemoveRange(publicationObj.TextFragments);
                Realm.RemoveRange(publicationObj.TimeStatsList);
                Realm.RemoveRange(publicationObj.ContentListValue);

                // Loops over a list copied by ToList rather than over the live shelf collection,
                // which is being unlinked inside the loop.
                foreach (var shelf in publication.Shelves.ToList())
                {
                    ((Shelf)shelf).RemovePublication(publication);
                }

                // Key and removal data are optional, so each is removed only when present; the
                // publication itself is removed last, after everything that refers to it.
                publication.Key.MatchSome(key => Realm.Remove((PublicationKey)key));
                publication.RemovalData.MatchSome(removalData => Realm.Remove((PublicationRemovalData)removalData));
                Realm.Remove((Publication)publication);
            });
        }

        /// <summary>
        /// Runs inside the Write of DeletePublication; clears the audiobook's link back to the
        /// ebook in every case and deletes it only when it is TTS and canDeleteTts is true.
        /// </summary>
        private void DeleteEbookSpecificData(IEbook ebook, bool canDeleteTts)
        {
            ebook.LinkedAudiobook.MatchSome(audiobook =>
            {
                audiobook.ResetLinkedEbook();

                if (audiobook.IsTts && canDeleteTts)
                {
                    this.LogDebug($"{nameof(DeleteEbookSpecificData)} RemoteId: {ebook.RemoteId}, Delete TTS data RemoteId: {audiobook.RemoteId}.");

                    // Recursive call through the one-argument overload; the TTS audiobook then
                    // passes through its own audio cleanup.
                    DeletePublication(audiobook);
                }
            });
        }

        /// <summary>
        /// Clears the ebook's back link so that the surviving ebook does not point to a removed
        /// audiobook, then removes the audio items and every AudioVoice with this remote id.
        /// </summary>
        private void DeleteAudiobookSpecificData(Publication audiobook)
        {
            audiobook.LinkedEbook.MatchSome(ebook => ebook.ResetLinkedAudiobook());

            Realm.RemoveRange(audiobook.AudioItemList);

            var voices = Realm.All<AudioVoice>()
                .Where(x => x.AudiobookRemoteId == audiobook.RemoteId);

            Realm.RemoveRange(voices);
        }

        public void DeletePublicationContent(IPublicationContent publicationContent)
        {
            Write(() => Realm.Remove((PublicationContent)publicationContent));
        }

        public void DeletePublicationContent(IPublication publication)
        {
            Write(() => Realm.RemoveRange(((Publication)publication).ContentListValue));
        }

        /// <summary>
        /// An unknown id does nothing; the progress is stored as a whole percentage of the total
        /// duration.
        /// </summary>
        public void UpdateAudiobookProgress(Guid audiobookId, long position)
        {
            Write(() =>
            {
                GetAudiobookById(audiobookId).MatchSome(audiobook =>
                {
                    // The encoded position gives a chapter index and a position in seconds within
                    // that chapter; the chapter with a matching FileIndex gives its start Offset,
                    // or 0 when no chapter matches.
                    var decodedPosition = EpubPosition.decodePosition(position);
                    var fileOffset = audiobook.Chapters.FirstOrNone(c => c.FileIndex == decodedPosition.chapterIndex)
                                                       .Select(c => c.Offset)
                                                       .ValueOr(0);

                    int currentPositionInSeconds = fileOffset + decodedPosition.position;
                    int totalSeconds = audiobook.TotalSeconds;

                    // A zero total has no percentage, so the progress stays as it was.
                    if (totalSeconds == 0)
                        return;

                    // Rounds up, e.g. offset 600 plus position 30 with total 3600 gives
                    // 630*100/3600 = 17.5, stored as 18.
                    audiobook.UpdateProgress((int)Math.Ceiling(currentPositionInSeconds * 100d / totalSeconds));
                });
            });
        }

        /// <summary>
        /// Throws on null, then forwards to StorePublications so that single and batch storing
        /// share one path.
        /// </summary>
        public void StorePublication(IPublication publication)
        {
            if (publication == null)
                throw new ArgumentNullException(nameof(publication));

            StorePublications(publication.AsEnumerable());
        }

        public void StorePublicationContent(IPublicationContent content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            // The cast requires the concrete PublicationContent type.
            Write(() => Realm.Add((PublicationContent)content));
        }

        #endregion Publication 

        #region Queries

        /// <summary>
        /// Lists the publications shown on shelves: TTS and trashed ones are left out, and the most
        /// recently first-downloaded come first.
        /// </summary>
        public IEnumerable<IPublication> GetAllShelvePublications() => Realm.All<Publication>()
                                                                            .Where(x => !x.IsTts && !x.IsTrashed)
                                                                            .OrderByDescending(x => x.FirstDownloadDate);

        /// <summary>
        /// Only fully downloaded (progress 100) publications that have a last access time, most
        /// recently accessed first.
        /// </summary>
        public IEnumerable<IPublication> GetAllDownloadedAndAccessedPublications() => Realm.All<Publication>()
                                                                                            .Where(x => !x.IsTts
                                                                                                     && !x.IsTrashed
                                                                                                     && x.DownloadProgress == 100
                                                                                                     && x.LastAccessValue != default)
                                                                                            .OrderByDescending(x => x.LastAccessValue);

        public IQueryable<IPublication> GetAllRemotePublications() => Realm.All<Publication>()
                                                            .Where(x => !x.IsLocalOnly);

        /// <summary>
        /// Returns every publication, including local-only, TTS and trashed ones.
        /// </summary>
        public IQueryable<IPublication> GetAllPublications() => Realm.All<Publication>();

        public IEnumerable<IPublication> GetTrashedPublications() => Realm.All<Publication>()
                                                            .Where(x => x.IsTrashed && !x.IsTts)
                                                            .OrderByDescending(x => x.TrashedDateVale);

        /// <summary>
        /// Loads every PublicationContent into memory and compares hashes byte by byte; contents
        /// without a hash never match, and a null hash returns an empty sequence because the
        /// null-conditional comparison is not true.
        /// </summary>
        public IEnumerable<IPublicationContent> GetPublicationContentsByHash(byte[] hash)
        {
            var items = Realm.All<PublicationContent>().ToList();
            return items.Where(x => x.Hash.HasValue && hash?.SequenceEqual(x.HashValue) == true)
                              .Select(pc => (IPublicationContent)pc);
        }

        /// <summary>
        /// Looks for a publication whose content type is TTS, whose IsTts flag is false and that is
        /// linked to an ebook; the first one whose linked ebook has the given LocalId is returned
        /// as an audiobook, otherwise none.
        /// </summary>
        public Option<IAudiobook> FindLectorForEbook(Guid localId) => Realm.All<Publication>()
                                                                  .Where(x => x.ContentTypeValue == (int)Common.Data.ContentType.TTS
                                                                  && !x.IsTts
                                                                  && x.LinkedEbookValue != null)
                                                                  .FirstOrNone(x => x.LinkedEbookValue.LocalId == localId)
                                                                  .Map(x => (IAudiobook)x);


        public bool AreThereAnyPublications() => Realm.All<Publication>().Any();


        public bool HasAnyLocal() => Realm.All<Publication>().Any(p => p.IsLocalOnly);

        public IQueryable<ITimeStats> GetAllTimeStats() => Realm.All<TimeStats>();

        /// <summary>
        /// Filters in memory through IsSynchrobook; as an iterator, it reads the Realm only when
        /// the caller enumerates the result, and again on every enumeration.
        /// </summary>
        public IEnumerable<IPublication> GetPublicationsWithSynchrobooks()
        {
            var publications = Realm.All<Publication>();

            foreach (var publication in publications)
            {
                if (publication.IsSynchrobook)
                {
                    yield return publication;
                }
            }
        }

        #endregion Queries

        public void StorePublications(IEnumerable<IPublication> publications)
        {
            // Cast throws InvalidCastException for any item that is not the concrete Publication
            // type.
            Add(publications.Cast<Publication>());
        }

        /// <summary>
        /// Without a last sync time, returns every non-local publication with a recorded trash
        /// change; with one, returns only those changed strictly after it.
        /// </summary>
        public IEnumerable<IPublication> GetTrashChangedSince(Option<DateTimeOffset> lastTrashSyncOrNone) =>
            lastTrashSyncOrNone.Match(lastTrashSync =>
                                          Realm.All<Publication>()
                                               .Where(x => x.IsLocalOnly == false
                                                        && x.LastTrashedChangedValue != null
                                                        && x.LastTrashedChangedValue > lastTrashSync),
                                      () =>
                                          Realm.All<Publication>()
                                               .Where(x => x.IsLocalOnly == false
                                                        && x.LastTrashedChangedValue != null));

        /// <summary>
        /// Upserts the presentation mode for an ebook and audio pair; a missing id becomes
        /// PresentationFormat.NoId, so an ebook-only entry is keyed as (ebookId, NoId).
        /// </summary>
        public void StoreFormOfPresentation(PresentationMode mode, Option<long> ebookId, Option<long> audioId)
        {
            var ebookRemoteId = ebookId.ValueOr(PresentationFormat.NoId);
            var audioRemoteId = audioId.ValueOr(PresentationFormat.NoId);
            Write(() =>
            {
                // Looks up the existing row for this exact pair so that one pair never gets a
                // second row; a new row is added only when none exists, and the mode is then set
                // in either case.
                var format = Realm.All<PresentationFormat>()
                    .FirstOrDefault(f => f.EbookRemoteIdValue == ebookRemoteId && f.AudioRemoteIdValue == audioRemoteId);
                if (format == null)
                {
                    format = Realm.Add(new PresentationFormat { EbookRemoteIdValue = ebookRemoteId, AudioRemoteIdValue = audioRemoteId });
                }

                format.PresentationModeValue = (int)mode;
            });
        }

        public void RestoreFromTrash(IPublication publication)
        {
            Write(() => ((Publication)publication).UpdateIsTrashed(false));

            // Notifies after the write has run.
            _notificationController.TrashesChanges();
        }

        /// <summary>
        /// Unknown ids are skipped. Each publication found is taken off all its shelves; a
        /// local-only publication is then removed outright, while any other is flagged as trashed
        /// and marked as not downloaded.
        /// </summary>
        public void MoveToTrash(IEnumerable<Guid> publicationIds, bool notify = true)
        {
            Write(() =>
            {
                foreach (var publicationId in publicationIds)
                {
                    GetById(publicationId).MatchSome(publication =>
                    {
                        var publicationObj = (Publication)publication;

                        foreach (var shelf in publicationObj.ShelfList)
                            shelf.RemovePublication(publicationObj);

                        if (publication.IsLocalOnly)
                        {
                            Realm.Remove(publicationObj);
                        }
                        else
                        {
                            publicationObj.UpdateIsTrashed(true);
                            publicationObj.MarkAsNotDownloaded();
                        }
                    });
                }
            });

            // The notification depends on the id list being non-empty, not on whether any id
            // matched a stored publication.
            if (notify && publicationIds.Any())
                _notificationController.TrashesChanges();
        }

        /// <summary>
        /// Throws on null; notifies only when at least one publication was updated, so an empty
        /// sequence raises no notification.
        /// </summary>
        public void MarkAsTrashed(IEnumerable<IPublication> publicationToMark, bool isTrashed)
        {
            if (publicationToMark == null)
                throw new ArgumentNullException(nameof(publicationToMark));

            var shouldNotify = false;
            Write(() =>
            {
                foreach (var publication in publicationToMark)
                {
                    ((Publication)publication).UpdateIsTrashed(isTrashed);
                    shouldNotify = true;
                }
            });

            if (shouldNotify)
                _notificationController.TrashesChanges();
        }

        /// <summary>
        /// Returns false for an unknown id; otherwise returns what Publication.MarkAsRead reports.
        /// </summary>
        public bool MarkAsRead(Guid publicationId) => GetById(publicationId)
                                                .Match(publication => ((Publication)publication).MarkAsRead(),
                                                       ()          => false);

        public bool MarkAsRead(IPublication publication)
        {
            if (publication == null)
                throw new ArgumentNullException(nameof(publication));

            return ((Publication)publication).MarkAsRead();
        }

        /// <summary>
        /// Returns false for an unknown id; otherwise returns what Publication.MarkAsUnread
        /// reports.
        /// </summary>
        public bool MarkAsUnread(Guid publicationId) => GetById(publicationId)
                                                .Match(publication => ((Publication)publication).MarkAsUnread(),
                                                       ()          => false);

        /// <summary>
        /// Matches each entry to a local publication by its BookId as remote id; entries with no
        /// local match are skipped, and both sync times are passed on to each match.
        /// </summary>
        public void MarkForRemoval(IEnumerable<BookToDeleteInfo> booksToDeleteInfos, DateTimeOffset serverSyncTimeUtc, DateTimeOffset localSyncTimeUtc)
        {
            if (booksToDeleteInfos == null)
                throw new ArgumentNullException(nameof(booksToDeleteInfos));

            Write(() =>
            {
                foreach (var bookToDeleteInfo in booksToDeleteInfos)
                {
                    GetPublicationByRemoteId(bookToDeleteInfo.BookId).MatchSome(publication => ((Publication)publication).MarkForRemoval(bookToDeleteInfo, serverSyncTimeUtc, localSyncTimeUtc));
                }
            });
        }

        /// <summary>
        /// Throws on null; for each DTO whose Id matches a local remote id, replaces that
        /// publication's AvailableFormats with a new SynchrobookFormats built from it.
        /// </summary>
        public void StoreAvailableFormats(IEnumerable<AvailableFormatsDTO> formats)
        {
            if (formats == null)
                throw new ArgumentNullException(nameof(formats));

            Write(() =>
            {
                foreach (var format in formats)
                {
                    GetPublicationByRemoteId(format.Id)
                        .MatchSome(p => ((Publication)p).AvailableFormats = SynchrobookFormats.Create(format));
                }
            });
        }

        /// <summary>
        /// Returns a list of books for which the 'Remove validity' license end date has ended.
        /// </summary>
        public IEnumerable<IPublication> GetPublicationsWithExpiredLicense() =>
            Realm.All<Publication>()
                 .Where(x => x.RemovalDataValue != null)
                 .ToList()  // doing client-side evaluation
                 .Where(x => x.CheckLicenseState() == PublicationLicenseState.Expired);

        /// <summary>
        /// Returns false for an unknown id. The analytics event is published before the update, so
        /// it carries both the new rating and the rating being replaced.
        /// </summary>
        public bool UpdateRating(Guid publicationId, int rating) =>
            GetById(publicationId).Match(publication =>
            {
                AnalyticsEvents.PublicationRated.Publish(publication.Title,
                                                         publication.Author,
                                                         publication.RemoteId,
                                                         rating,
                                                         publication.Rating);

                publication.UpdateRating(rating);
                return true;
            },
                    () => false);

        /// <summary>
        /// Ids with no local publication are skipped; the result holds, in input order, the
        /// publications the factory updated from their SyncData.
        /// </summary>
        public IEnumerable<IPublication> UpdateVersion(IEnumerable<PublicationToUpdate> publications)
        {
            List<IPublication> result = new List<IPublication>();

            Write(() =>
            {
                foreach (var toUpdate in publications)
                {
                    GetPublicationById(toUpdate.LocalId).MatchSome(publication =>
                    {
                        _publicationFactory.UpdateVersion(publication, toUpdate.SyncData);
                        result.Add(publication);
                    });
                }
            });
            return result;
        }

        /// <summary>
        /// Selects publications whose metadata is due for sync: accessed at least once and either
        /// never synced or synced before the last access. With a local id only that publication is
        /// checked, without the local-only and sample filters that the full query applies.
        /// </summary>
        public IEnumerable<IPublication> GetMetaToSync(Option<Guid> localId) =>
            localId.Match(id => Realm.FindOrNone<Publication>(id)
                                     .Where(x => x.LastAccessValue.HasValue &&
                                                 (x.TotalAccessCount >= 1))
                                     .ToEnumerable()
                                     .Where(x => !x.LastMetaDataSyncValue.HasValue ||
                                                 (x.LastMetaDataSyncValue.HasValue &&
                                                  (x.LastMetaDataSyncValue < x.LastAccessValue))),
                          () => Realm.All<Publication>()
                                     .Where(x => x.LastAccessValue != null &&
                                                 x.TotalAccessCount >= 1 &&
                                                 x.IsLocalOnly == false &&
                                                 x.IsSample == false)
                                     .AsEnumerable<Publication>()
                                     .Where(x => !x.LastMetaDataSyncValue.HasValue ||
                                                 (x.LastMetaDataSyncValue.HasValue &&
                                                  (x.LastMetaDataSyncValue < x.LastAccessValue))));


        /// <summary>
        /// Selects publications whose rating has a positive RatingTimeSinceEditValue, leaving out
        /// samples; with a local id only that publication is checked.
        /// </summary>
        public IEnumerable<IPublication> GetRatingsToSync(Option<Guid> localId) =>
           localId.Match(id => Realm.FindOrNone<Publication>(id)
                                    .Where(x => x.RatingTimeSinceEditValue is long and > 0 && !x.IsSample)
                                    .ToEnumerable(),
                         () => Realm.All<Publication>()
                                    .Where(x => x.RatingTimeSinceEditValue != null && x.RatingTimeSinceEditValue > 0 && x.IsSample == false)
                                    .AsEnumerable<Publication>());


        /// <summary>
        /// Matches by remote id and overwrites the access count and time totals sent by the server;
        /// unmatched entries are skipped.
        /// </summary>
        public void UpdateLocalMeta(IEnumerable<BookSyncResp> metaToUpdate)
        {
            Write(() =>
            {
                foreach (var meta in metaToUpdate)
                {
                    GetPublicationByRemoteId(meta.Id)
                        .MatchSome(publication => publication.UpdateTotals(meta.TotalAccessCount,
                                                                           meta.TotalSecondsSpent));
                }
            });
        }

        /// <summary>
        /// Each group holds the sync items for one book; its key is turned into a remote id, and
        /// the local id of every matched publication is returned even when none of its items is
        /// applied.
        /// </summary>
        public IEnumerable<Guid> ImportRemoteMetaUpdates(
            IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> metaList)
        {
            var result = new List<Guid>();
            Write(() =>
            {
                foreach (var metaToUpdate in metaList)
                {
                    var id = AbstractBookSyncItem.InterpretId(metaToUpdate.Key.Id);
                    GetPublicationByRemoteId(id.Id)
                        .MatchSome(publication =>
                        {
                            result.Add(publication.LocalId);
                            foreach (var bookSyncItem in metaToUpdate.AsEnumerable<AbstractSyncItem>())
                            {
                                switch (bookSyncItem.Type)
                                {
                                    // A last-read position also marks the access count as
                                    // synchronized, since the position came from the server.
                                    case CustomSyncType.LastReadPosition:
                                        {
                                            // The cast assumes that LastReadPosition items are
                                            // SimpleBookSync; any other type throws
                                            // InvalidCastException.
                                            var item = (SimpleBookSync)bookSyncItem;
                                            publication.UpdateLastAccessPosition(item.Value.ToOption());
                                            publication.AccessCountSynchronized();
                                        }
                                        break;

                                    case CustomSyncType.Meta:
                                        {
                                            // Meta items are assumed to be BookSync; item types
                                            // other than these two are ignored.
                                            var item = (BookSync)bookSyncItem;
                                            publication.UpdateMeta(item);
                                        }
                                        break;
                                }
                            }
                        });
                }
            });
            return result;
        }

        /// <summary>
        /// Every item in a group is treated as a SimpleBookSync rating; items without a value are
        /// skipped, and a value is stored as an int and then marked as synchronized.
        /// </summary>
        public IEnumerable<Guid> ImportRemoteRatings(
            IEnumerable<IGrouping<SyncItemId, AbstractSyncItem>> ratingList)
        {
            var result = new List<Guid>();
            Write(() =>
            {
                foreach (var rating in ratingList)
                {
                    var id = AbstractBookSyncItem.InterpretId(rating.Key.Id);
                    GetPublicationByRemoteId(id.Id)
                        .MatchSome(publication =>
                        {
                            result.Add(publication.LocalId);
                            foreach (var bookSyncItem in rating.AsEnumerable<AbstractSyncItem>())
                            {
                                var item = (SimpleBookSync)bookSyncItem;
                                if (item.Value.HasValue)
                                {
                                    ((Publication)publication).UpdateRating((int)item.Value.Value);
                                    publication.RatingSynchronized();
                                }
                            }
                        });
                }
            });
            return result;
        }

        /// <summary>
        /// Clears the pending access-count sync for each id found; unknown ids are ignored.
        /// </summary>
        public void SetAccessCountSynchronized(IEnumerable<Guid> needToUpdate)
        {
            Write(() =>
            {
                foreach (var id in needToUpdate)
                {
                    GetPublicationById(id).MatchSome(p => p.AccessCountSynchronized());
                }
            });
        }

        /// <summary>
        /// Clears the pending rating sync for each id found; unknown ids are ignored.
        /// </summary>
        public void SetRatingSynchronized(IEnumerable<Guid> notUpdatedIds)
        {
            Write(() =>
            {
                foreach (var id in notUpdatedIds)
                {
                    GetPublicationById(id).MatchSome(p => p.RatingSynchronized());
                }
            });
        }


        /// <summary>
        /// Removes every object of the four publication-related types in one Write, with the
        /// publications themselves last.
        /// </summary>
        public void Clear()
        {
            Write(() =>
            {
                Realm.RemoveAll<PublicationKey>();
                Realm.RemoveAll<PublicationContent>();
                Realm.RemoveAll<PublicationRemovalData>();
                Realm.RemoveAll<Publication>();
            });
        }

        /// <summary>
        /// Runs the full DeletePublication cascade, TTS deletion included, for each publication
        /// that is not local-only.
        /// </summary>
        public void ClearRemote()
        {
            Write(() =>
            {
                foreach (IPublication publication in GetAllRemotePublications())
                {
                    DeletePublication(publication);
                }
            });
        }

        /// <summary>
        /// The subscription stays active until the returned IDisposable is disposed; a null
        /// callback throws.
        /// </summary>
        public IDisposable ObserveLastReadAudioPublications(Action onChange)
        {
            if (onChange == null)
                throw new ArgumentNullException(nameof(onChange));

            // Only insertions or deletions count as a change; modifications of items alone do not
            // call onChange.
            static bool ChangeSetIndicesDidChange(ChangeSet change) => change.InsertedIndices.Any() || change.DeletedIndices.Any();

            return Realm.All<Publication>()
                        .Where(x => x.ContentTypeValue == (int)Common.Data.ContentType.TTS)
                        .OrderByDescending(x => x.LastAccessValue)
                        .AsRealmCollection()
                        .SubscribeForNotifications((sender, changes, error) =>
                        {
                            // Realm delivers null changes with the first callback, so SomeNotNull
                            // skips it and onChange runs only for later changes; the error
                            // argument is ignored.
                            changes.SomeNotNull()
                           .MatchSome(change =>
                           {
                               if (ChangeSetIndicesDidChange(change))
                               {
                                   onChange();
                               }
                           });
                        });
        }
    }
}
