/*
 * Builds the bookshelf, trash and custom-collection lists from the version-info and bookshelf
 * repositories, and applies the user's edits to collections, removals and trash restores. Every
 * change that alters a shelf saves it and pushes a signal into a subject. A throttled subscription
 * turns a burst of those signals into one call to the sync manager, on the task pool. An ebook and
 * its linked audiobook (a synchrobook) are kept together: listing folds linked audio into its
 * ebook's entry, and adding, removing, trashing and restoring act on both halves. Batch overloads
 * load all book items and collection maps once and then work in memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.Common.ViewModels;
using Ralmetra.Mobile.Common.Workflow;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Mobile.Common.Bookshelves
{
    /// <summary>
    /// Keeps no cached lists; each query method reads the repositories again, so results reflect
    /// the latest saved state.
    /// </summary>
    public class BookShelfService : IBookShelfService
    {
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly IBookShelfRepository _bookShelfRepository;
        private readonly IConfigWrapper _config;
        private readonly ILazyDownloadWorkflowWrapper _lazyDownloadWorkflow;
        private readonly ILogService _logService;
        private readonly IRemoveContentWorkflow _removeContentWorkflow;
        private readonly ISampleInfoRepository _sampleInfoRepository;
        private readonly ISyncManager _syncManager;

        /// <summary>
        /// Runtime type name, used as the source tag for every log call in this class.
        /// </summary>
        private string Tag { get; }
        /// <summary>
        /// When true, the listings keep only items that are not audio or that are also epub, so
        /// pure audiobooks drop out. It is read at query time, so changing it affects the next
        /// call.
        /// </summary>
        public bool HideAudiobooks { get; set; }

        /// <summary>
        /// Every mutation that changes a shelf pushes Unit here; the constructor's subscription
        /// throttles these into shelf syncs.
        /// </summary>
        private readonly ISubject<System.Reactive.Unit> _collectionChangedStream = new Subject<System.Reactive.Unit>();
        /// <summary>
        /// Holds the single subscription made in the constructor.
        /// </summary>
        private readonly SerialDisposable _collectionChangedSubscription = new SerialDisposable();

        /// <summary>
        /// Quiet period for the throttle. With signals at 0 s and 10 s, the sync runs once at 25 s.
        /// </summary>
        readonly TimeSpan _synchronizationDelay = TimeSpan.FromSeconds(15);

        public BookShelfService(IVersionInfoRepository versionInfoRepository, IBookShelfRepository bookShelfRepository,
            IConfigWrapper config, ILazyDownloadWorkflowWrapper lazyDownloadWorkflow,
            ILogService logService, IRemoveContentWorkflow removeContentWorkflow,
            ISampleInfoRepository sampleInfoRepository, IScheduleProvider scheduleProvider, ISyncManager syncManager)
        {
            _versionInfoRepository = versionInfoRepository;
            _bookShelfRepository = bookShelfRepository;
            _config = config;
            _lazyDownloadWorkflow = lazyDownloadWorkflow;
            _logService = logService;
            _removeContentWorkflow = removeContentWorkflow;
            _sampleInfoRepository = sampleInfoRepository;
            _syncManager = syncManager;
            Tag = GetType().Name;

            // Throttle forwards only the last signal after 15 s without a new one. ObserveOn moves
            // UpdateShelves onto the task pool, away from the UI or caller thread that pushed the
            // signal. Under Rx rules, an OnError delivered to OnSyncError ends the subscription,
            // and later signals then trigger no sync.
            _collectionChangedSubscription.Disposable = _collectionChangedStream.AsObservable()
                .Throttle(_synchronizationDelay)
                .ObserveOn(scheduleProvider.TaskPool)
                .SubscribeOn(scheduleProvider.TaskPool)
                .Subscribe(
                    _ => UpdateShelves(),
                    OnSyncError
                );
        }

        /// <summary>
        /// Only logs the error as a warning; it does not retry or resubscribe.
        /// </summary>
        private void OnSyncError(Exception exception)
        {
            _logService.Warning(Tag, $"OnSyncShelfsError: {exception}");
        }

        /// <summary>
        /// Runs on the task pool after the throttle fires, and does one of three things: skip,
        /// re-signal or sync.
        /// </summary>
        private void UpdateShelves()
        {
            _logService.Debug(Tag, "UpdateShelves started");

            // If a sync is already running, this signal is dropped rather than queued again.
            if (!_syncManager.IsUpdatingShelves)
            {
                // Resolves the view model from the container on every call. While the user is
                // editing shelves, it pushes a fresh signal instead of syncing. This restarts the
                // 15 s window and repeats until edit mode ends.
                if (IoCContainer.Instance.Resolve<IBookshelvesViewModel>().IsInEditMode)
                {
                    _logService.Debug(Tag, "UpdateShelves bookshelves in edit mode");
                    _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
                }
                else
                {
                    _logService.Debug(Tag, $"UpdateShelves executing SyncManager.UpdateShelves");
                    _syncManager.UpdateShelves();
                }
            }
            else
            {
                _logService.Debug(Tag, "UpdateShelves already updating shelves");
            }

            _logService.Debug(Tag, "UpdateShelves finished");
        }

        /// <summary>
        /// Lists trashed books for the trash view. Each item is marked restorable and starts
        /// unselected.
        /// </summary>
        public IEnumerable<BookshelfItem> GetTrashBookshelfItems()
        {
            _logService.Debug(Tag, "GetTrashBookshelfItems");

            // && binds tighter than ||, so the first filter is IsEpub || (IsAudio &&
            // !IsArtificialVoice). Artificial-voice audio therefore appears only if it is also
            // epub. The second filter applies HideAudiobooks as in the other listings.
            var trashedItems = _versionInfoRepository.GetAllTrashedBookItems().Where(item => item.IsEpub || item.IsAudio && !item.IsArtificialVoice)
                .Where(item => !HideAudiobooks || HideAudiobooks && (!item.IsAudio || item.IsEpub));

            // trashedItems is a deferred query. Its Where filters run twice over the repository
            // result: once for this log string and once for the returned list.
            _logService.Debug(Tag, $"GetTrashBookshelfItems items=[{string.Join(", ", trashedItems.Select(item => $"{item.Id} ({item.DocumentId} - {item.DocumentName})"))}]");

            // Materialised as the base type. UserRating falls back to 0 when unset, and
            // HasUserRating tells the two cases apart. MarkedAsRead is true whenever EndDate is
            // set.
            return trashedItems.Select(versionInfo => new BookBookshelfItem
            {
                CoverUrl = versionInfo.IconUrl,
                RemoteCoverUrl = versionInfo.CoverUrl,
                Title = versionInfo.DocumentName,
                Id = versionInfo.Id,
                Author = versionInfo.DocumentAuthor,
                IsSelected = false,
                IsLocal = versionInfo.IsDocumentLocalOnly,
                HasDownloadedContent = versionInfo.HasDownloadedContent(),
                CanBeRestored = true,
                HasAudioContent = versionInfo.IsAudio,
                HasEpubContent = versionInfo.IsEpub,
                ReadingProgress = versionInfo.Progress,
                HasUserRating = versionInfo.UserRating.HasValue,
                UserRating = versionInfo.UserRating ?? 0,
                MarkedAsRead = versionInfo.EndDate != null
            }).ToList<BookshelfItem>();
        }

        /// <summary>
        /// Without collectionId, it returns all visible items, or the supplied bookshelfItems. With
        /// an id, it returns the visible items on that shelf, newest first. The optional arguments
        /// let a caller pass preloaded data so that no repository lookups happen per shelf, which
        /// is how GetCustomCollectionBookshelfItems uses it.
        /// </summary>
        public IEnumerable<BookBookshelfItem> GetBookshelfItems(long? collectionId = null, IEnumerable<long> docsInCollection = null, IBookShelfWrapper bookShelf = null, IEnumerable<BookBookshelfItem> bookshelfItems = null)
        {
            _logService.Debug(Tag, $"GetBookshelfItems started collectionId={collectionId} docsInCollection=[{(docsInCollection != null ? String.Join(", ", docsInCollection) : String.Empty)}] bookShelf=[Id={bookShelf?.Id}, Name={bookShelf?.Name}] bookShelfItems=[{(bookshelfItems != null ? string.Join(", ", bookshelfItems.Select(item=> item.Id)) : String.Empty)}]");

            // Caller-supplied items replace the full visible-item query; either source is copied
            // into a new list.
            var allItems = (bookshelfItems ?? GetAllVisibleBookshelfItems()).ToList();
            var collectionItems = new List<BookBookshelfItem>();

            if (collectionId.HasValue)
            {
                bookShelf = bookShelf ?? _bookShelfRepository.GetById(collectionId.Value);

                // An unknown shelf id gives an empty list, not all items.
                if (bookShelf == null)
                {
                    return new List<BookBookshelfItem>();
                }

                // Keyed by version id; ToDictionary throws ArgumentException if two items share an
                // Id.
                var resDictionary = allItems.ToDictionary(x => x.Id, x => x);
                // Documents in the shelf that are not among the visible items are silently skipped
                // by the ContainsKey filter. This covers trashed, hidden or folded-in audio
                // documents.
                docsInCollection = docsInCollection ?? _bookShelfRepository.GetDocumentsInCollection(collectionId.Value);

                // Each item is sorted by the later of LastAccess and DownloadDate. For example,
                // LastAccess 10 and DownloadDate 7 sort at 10, while a null LastAccess falls back
                // to DownloadDate.
                collectionItems.AddRange(
                    docsInCollection.Where(documentId => resDictionary.ContainsKey(documentId))
                        .Select(documentId => new
                        {
                            Item = resDictionary[documentId],
                            OrderDate =
                                resDictionary[documentId].LastAccess != null && resDictionary[documentId].LastAccess > resDictionary[documentId].DownloadDate
                                ? resDictionary[documentId].LastAccess
                                : resDictionary[documentId].DownloadDate
                        })
                        .OrderByDescending(x => x.OrderDate).Select(x => x.Item)
                );
            }
            else
            {
                // Uses the same list instance, without a further copy.
                collectionItems = allItems;
            }

            // Every returned item gets IsSelected true when a shelf is known and false otherwise.
            // On the no-collection path, bookShelf stays null unless the caller passed one.
            collectionItems.ForEach(item => item.IsSelected = bookShelf != null);

            return collectionItems;
        }

        /// <summary>
        /// Builds one collection entry per custom shelf, with its visible-book count and a cover,
        /// sorted by name. When selectedBook is given, shelves already holding that book are marked
        /// selected.
        /// </summary>
        public IEnumerable<BookshelfItem> GetCustomCollectionBookshelfItems(BookBookshelfItem selectedBook = null)
        {
            _logService.Debug(Tag, $"GetCustomCollectionBookshelfItems");

            // A null selectedBook or an unknown id leaves shelves null, so every IsSelected falls
            // back to false.
            var selectedVersion = selectedBook != null ? _versionInfoRepository.GetById(selectedBook.Id) : null;
            var shelves = selectedVersion != null ? _bookShelfRepository.GetAllShelves(selectedVersion).ToList() : null;

            if (shelves != null)
            {
                _logService.Debug(Tag, $"GetCustomCollectionBookShelfItems book shelves=[{string.Join(", ", shelves.Select(x=> $"({x.Id} - {x.Name})"))}]");
            }

            // Loaded once and passed into GetBookshelfItems for every shelf, so the visible-item
            // query is not repeated per shelf.
            var allVisibleItems = GetAllVisibleBookshelfItems().ToList();
            var docsByCollection = _bookShelfRepository.GetDocumentsByCollections();

            // The result is a lazy query. The Select body, with its GetBookshelfItems call and log
            // line, runs each time the caller enumerates it.
            return _bookShelfRepository.GetAllItems().Where(bookShelf => bookShelf.IsCustom)
                .Select(x =>
                {
                    // A shelf with no entry in the map gets an empty list, giving Count 0 and a
                    // null cover.
                    var docs = docsByCollection.ContainsKey(x.Id) ? docsByCollection[x.Id] : new List<long>();
                    var items = GetBookshelfItems(x.Id, docs, x, allVisibleItems).ToList();
                    // The cover comes from the first item, in the shelf's newest-first order, that
                    // has a non-empty CoverUrl.
                    var firstItemWithCover = items.FirstOrDefault(item => !string.IsNullOrEmpty(item.CoverUrl));

                    _logService.Debug(Tag, $"GetCustomCollectionBookShelfItems shelf id={x.Id} name={x.Name} count={items.Count}");

                    return new CollectionBookshelfItem
                    {
                        Count = items.Count,
                        Name = x.Name,
                        Id = x.Id,
                        IsCustom = x.IsCustom,
                        CoverUrl = firstItemWithCover?.CoverUrl,
                        RemoteCoverUrl = firstItemWithCover?.RemoteCoverUrl,
                        IsSelected = shelves?.Any(s => s.Id == x.Id) ?? false
                    };
                }).OrderBy(x=> x.Name);
        }

        /// <summary>
        /// Produces the main shelf list. It loads all books, applies the unlimited-access rule,
        /// keeps ebooks plus any audio that cannot fold into an ebook, and maps each to an item
        /// sorted newest first.
        /// </summary>
        private IEnumerable<BookBookshelfItem> GetAllVisibleBookshelfItems()
        {
            var stopwatch = Stopwatch.StartNew();
            _logService.Debug(Tag, "GetAllVisibleBookshelfItems started");

            var canReadUnlimited = _config.CanReadUnlimited;
            // Keyed by version id for the link lookups below; a duplicate Id would make
            // ToDictionary throw.
            var docIds = _versionInfoRepository.GetAllBookItems()
                .Where(item => !HideAudiobooks || HideAudiobooks && (!item.IsAudio || item.IsEpub))
                .ToDictionary(x => x.Id, x => x);

            // Without unlimited access, it removes unlimited, non-trashed ebooks whose linked
            // audiobook is not unlimited.
            if (!canReadUnlimited)
            {
                var synchronizedIds = new List<long>();
                foreach (var versionInfo in docIds.Where(x => x.Value.IsEpub && !x.Value.IsTrashed && x.Value.IsUnlimited).Select(x => x.Value))
                {
                    if (versionInfo.IsUnlimited)
                    {
                        if (versionInfo.LinkedAudiobookVersionId.HasValue && !versionInfo.LinkedAudiobook.IsUnlimited)
                        {
                            synchronizedIds.Add(versionInfo.Id);
                        }
                    }
                }

                // Removal happens in a second loop because changing a Dictionary while enumerating
                // it throws InvalidOperationException.
                foreach (var id in synchronizedIds)
                {
                    docIds.Remove(id);
                }
            }

            //prepare list of ebooks
            var ebooks = docIds.Where(x => x.Value.IsEpub && !x.Value.IsTrashed).Select(x => x.Value).ToList();
            //prepare list of audio
            var audios = docIds.Where(x => x.Value.IsAudio && !x.Value.IsArtificialVoice && !x.Value.IsTrashed).Select(x => x.Value).ToList();

            // An audio document gets its own entry when it has no linked ebook, when that ebook is
            // absent from docIds (for example, removed by the unlimited rule above), or when the
            // ebook is trashed. Otherwise it is shown through its ebook's entry.
            foreach (var audio in audios)
            {
                if(!audio.LinkedEbookVersionId.HasValue)
                {
                    ebooks.Add(audio);
                    continue;
                }

                var linkedEbook = docIds.ContainsKey(audio.LinkedEbookVersionId.Value) ? docIds[audio.LinkedEbookVersionId.Value] : null;
                if (linkedEbook == null)
                {
                    ebooks.Add(audio);
                    continue;
                }

                if (linkedEbook.IsTrashed) //not ready sync
                {
                    ebooks.Add(audio);
                }
            }

            // Maps ebook id to a linked, non-trashed, human-voice audio. Unlimited audio is kept
            // when the user lacks unlimited reading or the current unlimited state allows audio.
            // GroupBy plus First keeps one audio per ebook, so ToDictionary cannot hit a duplicate
            // key.
            var unlimitedInfo = _config.GetCurrentUnlimitedState();
            var audioLinkedWithEbook = audios.Where(x=>x.LinkedEbookVersionId != null)
                .Where(x=>!x.IsUnlimited || x.IsUnlimited && (!canReadUnlimited || unlimitedInfo.CanAccessAudio))
                .GroupBy(x => x.LinkedEbookVersionId)
                .Select(group => group.First())
                .ToDictionary(info => info.LinkedEbookVersionId);

            _logService.Debug(Tag, $"GetAllVisibleBookshelfItems items({ebooks.Count})=[{string.Join(", ", ebooks.Select(item => $"{item.Id} ({item.DocumentId} - {item.DocumentName})"))}]");

            // An ebook gets audio flags and AudiobookVersionId from its mapped audio only when the
            // map holds it; HasAudioContent also needs HasAudioSynchronized. An audio item uses
            // its own Id. The anonymous type carries OrderDate only for sorting, and
            // DownloadInProgress is asked of the lazy-download workflow per item.
            var visibleVersions = ebooks.Select(x => new
            {
                Item = new BookBookshelfItem
                {
                    CoverUrl = x.IconUrl,
                    RemoteCoverUrl = x.CoverUrl,
                    Title = x.DocumentName,
                    Id = x.Id,
                    Author = x.DocumentAuthor,
                    HasEpubContent = x.IsEpub,
                    HasAudioContent = x.IsAudio || (x.HasAudioSynchronized && audioLinkedWithEbook.ContainsKey(x.Id)),
                    AudioContentIsArtificial = x.IsArtificialVoice || x.SyncedAudioIsArtificial,
                    IsEbookUnlimited = x.IsEpub && x.IsUnlimited,
                    IsAudiobookUnlimited = x.IsAudio && x.IsUnlimited || (x.HasAudioSynchronized && audioLinkedWithEbook.ContainsKey(x.Id) && audioLinkedWithEbook[x.Id].IsUnlimited),
                    AudiobookVersionId = x.IsAudio ? x.Id : (audioLinkedWithEbook.ContainsKey(x.Id) ? audioLinkedWithEbook[x.Id].Id : (long?)null),
                    IsLocal = x.IsDocumentLocalOnly,
                    IsManual = x.IsManual,
                    HasDownloadedContent = x.HasDownloadedContent(),
                    DownloadInProgress = _lazyDownloadWorkflow.IsDownloading(x),
                    ReadingProgress = x.Progress,
                    MarkedAsRead = x.EndDate != null,
                    HasUserRating = x.UserRating.HasValue,
                    UserRating = x.UserRating ?? 0
                },
                x.OrderDate
            }).OrderByDescending(item => item.OrderDate).Select(x => x.Item).ToList();

            stopwatch.Stop();
            _logService.Debug(Tag, $"GetAllVisibleBookshelfItems finished in {stopwatch.ElapsedMilliseconds} ms");

            return visibleVersions;
        }

        /// <summary>
        /// An unknown id is ignored. This does not check name uniqueness, which
        /// BookshelfWithNameExists covers. A successful rename is saved and signals a sync.
        /// </summary>
        public void UpdateBookshelfName(long id, string newName)
        {
            var bookshelfData = _bookShelfRepository.GetById(id);

            if (bookshelfData == null)
            {
                return;
            }

            bookshelfData.Name = newName;
            bookshelfData.Save();

            _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
        }

        /// <summary>
        /// Soft delete: the shelf is flagged IsRemoved and saved, not deleted from the repository.
        /// </summary>
        public void RemoveCollection(long id)
        {
            var bookshelfData = _bookShelfRepository.GetById(id);
            if (bookshelfData == null)
            {
                return ;
            }

            bookshelfData.IsRemoved = true;
            bookshelfData.Save();

            _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
        }

        /// <summary>
        /// Compares names case-insensitively in the current culture, and shelves with null or empty
        /// names never match. ignoreCollectionId excludes the shelf being renamed. For example,
        /// renaming shelf 5 from "Poetry" to "poetry" with ignoreCollectionId 5 returns false.
        /// </summary>
        public bool BookshelfWithNameExists(string name, long? ignoreCollectionId = null)
        {
            return _bookShelfRepository.GetAllCustom().Any(
                shelf => ignoreCollectionId.HasValue
                    ? shelf.Id != ignoreCollectionId.GetValueOrDefault() && !string.IsNullOrEmpty(shelf.Name) && shelf.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)
                    : !string.IsNullOrEmpty(shelf.Name) && shelf.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Unknown shelf or version ids do nothing. For a synchrobook, whichever halves are on the
        /// shelf are removed, audiobook first. Membership is read before any deletion, and each
        /// removal saves and signals separately.
        /// </summary>
        public void RemoveFromCollection(long collectionId, long versionInfoId)
        {
            var shelfData = _bookShelfRepository.GetById(collectionId);
            if (shelfData == null)
            {
                return;
            }

            var versionInfo = _versionInfoRepository.GetById(versionInfoId);

            if (versionInfo == null)
            {
                return;
            }

            if (versionInfo.IsSynchrobook)
            {
                var ebook = versionInfo.IsEpub ? versionInfo : versionInfo.LinkedEbook;
                var audiobook = versionInfo.IsAudio ? versionInfo : versionInfo.LinkedAudiobook;

                var shelfHasEbook = shelfData.Contains(ebook);
                if (shelfData.Contains(audiobook))
                {
                    RemoveBookFromCollection(shelfData, audiobook);
                }
                if (shelfHasEbook)
                {
                    RemoveBookFromCollection(shelfData, ebook);
                }
            }
            else
            {
                if (!shelfData.Contains(versionInfo))
                {
                    return;
                }

                RemoveBookFromCollection(shelfData, versionInfo);
            }
        }

        /// <summary>
        /// For an epub, the linked audio is optionally removed first, then the ebook. A failed
        /// ebook removal sets the error message; a successful trash also clears the ebook from all
        /// collections. Audio goes through RemoveAudioFromShelf. An unknown id, or a document that
        /// is neither epub nor audio, returns an empty result.
        /// </summary>
        public async Task<RemoveResult> RemoveFromShelf(long versionInfoId, bool moveToTrash, bool handleBothPartsOfSynchrobook = true)
        {
            var document = _versionInfoRepository.GetById(versionInfoId);
            var result = new RemoveResult();

            if (document == null)
            {
                return result;
            }

            if (document.IsEpub)
            {
                if (handleBothPartsOfSynchrobook)
                {
                    var audioInfo = _versionInfoRepository.GetAudioVersionInfoForEbook(document);
                    if (audioInfo != null)
                    {
                        result.WasAudiobokRemoved = await RemoveAudioFromShelf(audioInfo, moveToTrash);
                    }
                }

                result.WasEbookRemoved = _removeContentWorkflow.RemoveEbook(document, moveToTrash);

                if (result.WasEbookRemoved == false)
                {
                    result.ErrorMessage = StringResources.ShelfFragmentRemoveErrorMessage;
                }
                else
                {
                    if (moveToTrash)
                    {
                        RemoveBookFromAllCollections(document);
                    }
                }

                return result;
            }

            if (document.IsAudio)
            {
                result.WasAudiobokRemoved = await RemoveAudioFromShelf(document, moveToTrash);
            }

            return result;
        }

        /// <summary>
        /// All book items and the document-to-collections map are loaded once, then each id is
        /// handled in memory. A document that is neither epub nor audio adds no result, so the
        /// result list can be shorter than the input and its positions do not always line up with
        /// the input ids.
        /// </summary>
        public async Task<IEnumerable<RemoveResult>> RemoveFromShelf(IEnumerable<long> versionInfoId, bool moveToTrash, bool handleBothPartsOfSynchrobook = true)
        {
            var stopwatch = Stopwatch.StartNew();
            // Count() enumerates the input once for the log; the loop enumerates it again.
            _logService.Debug(Tag, $"RemoveFromShelf started versionInfoId.Count={versionInfoId.Count()} moveToTrash={moveToTrash} handleBothPartsOfSynchrobook={handleBothPartsOfSynchrobook}");

            var results = new List<RemoveResult>();
            var documents = _versionInfoRepository.GetAllBookItems();
            var collectionIdsByDocs = _bookShelfRepository.GetCollectionsByDocuments();

            foreach (var viId in versionInfoId)
            {
                var result = new RemoveResult();
                var document = documents.FirstOrDefault(doc => doc.Id == viId);

                if (document == null)
                {
                    results.Add(result);
                    continue;
                }

                // Taken from the map loaded at the start. It is passed to the workflow and also
                // gates collection cleanup, so documents on no shelf skip the shelf lookups.
                var docInAnyCollection = collectionIdsByDocs.ContainsKey(document.Id);

                if (document.IsEpub)
                {
                    if (handleBothPartsOfSynchrobook)
                    {
                        // The linked audio is found only if it is among the preloaded items;
                        // otherwise only the ebook is handled.
                        var audioInfo = documents.FirstOrDefault(doc => document.LinkedAudiobookVersionId.HasValue && document.LinkedAudiobookVersionId == doc.Id);
                        if (audioInfo != null)
                        {
                            var audioDocInAnyCollection = collectionIdsByDocs.ContainsKey(audioInfo.Id);
                            result.WasAudiobokRemoved = await RemoveAudioFromShelf(audioInfo, moveToTrash, audioDocInAnyCollection);
                        }
                    }

                    result.WasEbookRemoved = _removeContentWorkflow.RemoveEbook(document, moveToTrash, docInAnyCollection);

                    if (result.WasEbookRemoved == false)
                    {
                        result.ErrorMessage = StringResources.ShelfFragmentRemoveErrorMessage;
                    }
                    else
                    {
                        // Unlike the single-item overload, this clears collections only when the
                        // start-of-call map showed the ebook on some shelf.
                        if (moveToTrash && docInAnyCollection)
                        {
                            RemoveBookFromAllCollections(document);
                        }
                    }

                    results.Add(result);
                    continue;
                }

                if (document.IsAudio)
                {
                    result.WasAudiobokRemoved = await RemoveAudioFromShelf(document, moveToTrash, docInAnyCollection);
                    results.Add(result);
                }
            }

            _logService.Debug(Tag, $"RemoveFromShelf finished in {stopwatch.ElapsedMilliseconds} ms");
            return results;
        }

        /// <summary>
        /// removeFromShelves is passed to the workflow and gates collection cleanup. It defaults to
        /// true for the single-item path.
        /// </summary>
        private async Task<bool> RemoveAudioFromShelf(IVersionInfo audio, bool moveToTrash, bool removeFromShelves = true)
        {
            var stopwatch = Stopwatch.StartNew();
            _logService.Debug(Tag, $"RemoveAudioFromShelf started audio.Id={audio.Id} moveToTrash={moveToTrash} removeFromShelves={removeFromShelves}");
            var result = await _removeContentWorkflow.RemoveAudiobook(audio, moveToTrash, removeFromShelves);

            // Shelf membership is cleared only when trashing; a plain content removal keeps the
            // audio on its shelves.
            if (moveToTrash && removeFromShelves)
            {
                RemoveBookFromAllCollections(audio);
            }

            _logService.Debug(Tag, $"RemoveAudioFromShelf finished in {stopwatch.ElapsedMilliseconds} ms");
            return result;
        }

        /// <summary>
        /// Shelves are materialised with ToList before any deletion. Each removal then saves and
        /// signals the sync stream on its own.
        /// </summary>
        private void RemoveBookFromAllCollections(IVersionInfo document)
        {
            var stopwatch = Stopwatch.StartNew();
            _logService.Debug(Tag, $"RemoveBookFromAllCollections started document.Id={document.Id}");

            foreach (var shelf in _bookShelfRepository.GetAllShelves(document).ToList())
            {
                RemoveBookFromCollection(shelf, document);
            }

            _logService.Debug(Tag, $"RemoveBookFromAllCollections finished in {stopwatch.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// True as soon as at least one sample-info record is stored.
        /// </summary>
        public bool HasDownloadedFragments => _sampleInfoRepository.GetCount() > 0;

        /// <summary>
        /// Each fragment version's sample info is deleted by its full-book id and version;
        /// fragments with no sample info are skipped.
        /// </summary>
        public void RemoveAllFragments()
        {
            foreach (var versionInfo in _versionInfoRepository.GetAllFragments())
            {
                var infoWrapper = _sampleInfoRepository.GetByVersionId(versionInfo.Id);
                if (infoWrapper != null)
                {
                    _sampleInfoRepository.Delete(infoWrapper.FullBookId, infoWrapper.FullBookVersion, false);
                }
            }
        }

        /// <summary>
        /// Toggles membership and returns false only when the shelf is unknown. Synchrobooks go
        /// through the paired toggle, and other books are added if absent or removed if present.
        /// </summary>
        public bool AddOrRemoveBookFromCollection(long collectionId, long versionId)
        {
            var versionInfo = _versionInfoRepository.GetById(versionId);
            var existingShelf = _bookShelfRepository.GetById(collectionId);

            if (existingShelf == null)
            {
                _logService.Debug(Tag, $"AddOrRemoveBookFromCollection shelf with id={collectionId} not found");
                return false;
            }

            if (versionInfo.IsSynchrobook)
            {
                AddOrRemoveSynchrobookFromCollection(versionInfo, existingShelf);
                return true;
            }

            var contains = existingShelf.Contains(versionInfo);

            _logService.Debug(Tag, $"AddOrRemoveBookFromCollection shelf contains version info - {contains}");

            if (!contains)
            {
                AddBookToCollection(existingShelf, versionInfo);
            }
            else
            {
                RemoveBookFromCollection(existingShelf, versionInfo);
            }

            return true;
        }

        /// <summary>
        /// Loads both versions by id and hands them to the private merge. That merge copies
        /// membership in both directions, so the order of its two arguments does not change the
        /// outcome.
        /// </summary>
        public void MergeSynchrobookCollections(long ebookVersionId, long audiobookVersionId)
        {
            var eBook = _versionInfoRepository.GetById(ebookVersionId);
            var aBook = _versionInfoRepository.GetById(audiobookVersionId);

            MergeSynchrobookCollections(aBook, eBook);
        }

        /// <summary>
        /// Does nothing if either half is null or trashed. Otherwise each half is added to the
        /// shelves only the other half is on. For example, an ebook in {1,2} and audio in {2,3}
        /// both end up in {1,2,3}.
        /// </summary>
        private void MergeSynchrobookCollections(IVersionInfo ebookVersion, IVersionInfo audioVersion)
        {
            if (audioVersion == null || ebookVersion == null)
            {
                return;
            }

            if (audioVersion.IsTrashed || ebookVersion.IsTrashed)
            {
                return;
            }

            var ebookCollections = _bookShelfRepository.GetAllShelves(ebookVersion).ToDictionary(x => x.Id, x => x);
            var audiobookCollections = _bookShelfRepository.GetAllShelves(audioVersion).ToDictionary(x => x.Id, x => x);

            var ebookMissingIn = ebookCollections.Values.Where(collection => !audiobookCollections.ContainsKey(collection.Id)).ToList();
            var audiobookMissingIn = audiobookCollections.Values.Where(collection => !ebookCollections.ContainsKey(collection.Id)).ToList();

            foreach(var collectionAudio in ebookMissingIn)
            {
                AddBookToCollection(collectionAudio, audioVersion);
            }

            foreach (var collectionVersion in audiobookMissingIn)
            {
                AddBookToCollection(collectionVersion, ebookVersion);
            }
        }

        /// <summary>
        /// A version that is not trashed is left alone. Otherwise it is taken out of the Trash
        /// collection and saved, then cleared from all other collections. A synchrobook then
        /// rejoins its partner's shelves.
        /// </summary>
        public void RestoreFromTrash(long versionId)
        {
            var document = _versionInfoRepository.GetById(versionId);

            if (!document.IsTrashed)
            {
                return;
            }

            var trashCollection = _bookShelfRepository.Trash;

            trashCollection.DeleteDocument(document);
            trashCollection.Save();

            // After this, the restored book holds no shelf except those copied from its partner by
            // the merge below.
            RemoveBookFromAllCollections(document);

            if (document.IsSynchrobook)
            {
                var ebookVersion = document.IsEpub ? document : document.LinkedEbook;
                var audiobookVersion = document.IsAudio ? document : document.LinkedAudiobook;

                MergeSynchrobookCollections(ebookVersion: ebookVersion, audioVersion: audiobookVersion);

                // Restoring an ebook also takes its artificial-voice audio out of trash. The trash
                // list never shows such audio, so it could not be restored from there by itself.
                if (document.IsEpub && audiobookVersion.IsArtificialVoice)
                {
                    trashCollection.DeleteDocument(audiobookVersion);
                    trashCollection.Save();
                }
            }

        }

        /// <summary>
        /// Batch restore over items loaded once. Unknown or non-trashed ids are skipped, and the
        /// Trash collection is saved after each deletion.
        /// </summary>
        public void RestoreFromTrash(IEnumerable<long> versionIds)
        {
            var documents = _versionInfoRepository.GetAllBookItems();
            var trashCollection = _bookShelfRepository.Trash;

            foreach (var verId in versionIds)
            {
                var document = documents.FirstOrDefault(vi => vi.Id == verId);
                if (document == null || !document.IsTrashed)
                {
                    continue;
                }

                trashCollection.DeleteDocument(document);
                trashCollection.Save();

                RemoveBookFromAllCollections(document);

                if (document.IsSynchrobook)
                {
                    var ebookVersion = document.IsEpub ? document : document.LinkedEbook;
                    var audiobookVersion = document.IsAudio ? document : document.LinkedAudiobook;

                    MergeSynchrobookCollections(ebookVersion: ebookVersion, audioVersion: audiobookVersion);

                    if (document.IsEpub && audiobookVersion.IsArtificialVoice)
                    {
                        trashCollection.DeleteDocument(audiobookVersion);
                        trashCollection.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Does not check for a duplicate name. The shelf is saved before its Id is returned, and a
        /// sync is signalled.
        /// </summary>
        public long CreateCollection(string collectionName)
        {
            var shelf = _bookShelfRepository.Create();
            shelf.Name = collectionName;
            shelf.Save();
            _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
            return shelf.Id;
        }

        public bool CollectionExists(long collectionId)
        {
            return _bookShelfRepository.GetById(collectionId) != null;
        }

        /// <summary>
        /// Driven by the half that was tapped. If that half is on the shelf, both halves are
        /// removed. Otherwise it is added, and the partner is added only if absent and not trashed.
        /// For example, tapping an ebook on a shelf that holds only its audio adds the ebook and
        /// keeps the audio.
        /// </summary>
        private void AddOrRemoveSynchrobookFromCollection(IVersionInfo versionInfo, IBookShelfWrapper targetShelf)
        {
            var ebook = versionInfo.IsEpub ? versionInfo : versionInfo.LinkedEbook;
            var audiobook = versionInfo.IsAudio ? versionInfo : versionInfo.LinkedAudiobook;

            var shelfContainsEbook = targetShelf.Contains(ebook);
            var shelfContainsAudiobook = targetShelf.Contains(audiobook);

            if (versionInfo.IsEpub)
            {
                if (shelfContainsEbook)
                {
                    RemoveBookFromCollection(targetShelf, ebook);
                    if (shelfContainsAudiobook)
                    {
                        RemoveBookFromCollection(targetShelf, audiobook);
                    }
                }
                else
                {
                    AddBookToCollection(targetShelf, ebook);
                    if (!shelfContainsAudiobook)
                    {
                        if (!audiobook.IsTrashed)
                        {
                            AddBookToCollection(targetShelf, audiobook);
                        }
                    }
                }
            }
            else
            {
                if (shelfContainsAudiobook)
                {
                    RemoveBookFromCollection(targetShelf, audiobook);
                    if (shelfContainsEbook)
                    {
                        RemoveBookFromCollection(targetShelf, ebook);
                    }
                }
                else
                {
                    AddBookToCollection(targetShelf, audiobook);
                    if (!shelfContainsEbook)
                    {
                        if (!ebook.IsTrashed)
                        {
                            AddBookToCollection(targetShelf, ebook);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// AddDocument's result decides the rest: only a real change is saved and signalled, so
        /// re-adding a present document causes no save or sync.
        /// </summary>
        private void AddBookToCollection(IBookShelfWrapper existingShelf, IVersionInfo versionInfo)
        {
            if (existingShelf.AddDocument(versionInfo))
            {
                existingShelf.Save();
                _logService.Debug(Tag, $"AddBookToCollection document added");
                _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
            }
        }

        /// <summary>
        /// Mirrors AddBookToCollection: only an actual deletion is saved and signalled.
        /// </summary>
        private void RemoveBookFromCollection(IBookShelfWrapper existingShelf, IVersionInfo versionInfo)
        {
            if (existingShelf.DeleteDocument(versionInfo))
            {
                existingShelf.Save();
                _logService.Debug(Tag, $"RemoveBookFromCollection document removed");
                _collectionChangedStream.OnNext(System.Reactive.Unit.Default);
            }
        }
    }
}
