/*
 * Synchronizes one publication's bookmarks and quotes with the server over an ICoreConnection.
 * SyncTextFragment loads the publication, and PrepareDataToSync turns the locally edited fragments
 * into sync items and asks the server through GetSyncList which ids to export and which to import.
 * The selected items are exported first, then server items are fetched and stored through the
 * text-fragment repository. The local sync state is updated next, and listeners are notified when
 * anything was exchanged.
 */
using System;
using System.Linq;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.TextFragments;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Sync.Extensions;

namespace Ralmetra.Mobile.Sync.Publications.Meta
{
    public class TextFragmentSyncService : ITextFragmentSyncService
    {
        private readonly ILogService _logService;
        private string Tag => GetType().FullName;
        private readonly ITextFragmentSyncRepository _textFragmentSyncRepository;
        private readonly IPublicationRepository _publicationRepository;
        private readonly IPublicationNotificationController _notificationController;

        public TextFragmentSyncService(ILogService logService,
            ITextFragmentSyncRepository textFragmentSyncRepository,
            IPublicationRepository publicationRepository,
            IPublicationNotificationController notificationController)
        {
            _logService = logService;
            _textFragmentSyncRepository = textFragmentSyncRepository;
            _publicationRepository = publicationRepository;
            _notificationController = notificationController;
        }
        public void SyncTextFragment(ICoreConnection connection, Guid publicationId)
        {
            try
            {
                // A missing publication only logs a warning and returns normally.
                _publicationRepository
                    .GetPublicationById(publicationId)
                    .Match(publication =>
                        {
                            var syncData = PrepareDataToSync(connection, publication);

                            // Export is expected to answer with an empty array for text fragments;
                            // a non-empty answer only logs a warning.
                            if (syncData.ItemsToExport.Any() && connection.Export(syncData.ItemsToExport.ToList<AbstractSyncItem>()).Length != 0)
                                _logService.Warning(Tag, "Export response should be empty for exporting text fragments");

                            // Import also runs whenever something was exported, even if the server
                            // listed nothing to import.
                            if (syncData.ImportRequest.NeedsImport || syncData.ItemsToExport.Any())
                                ImportFromServer(connection, syncData.ImportRequest, publication);

                            // UpdateAfterSync runs for every publication that was found, even when
                            // nothing was exchanged; the notification is sent only when items were
                            // exported or an import was needed.
                            UpdateAfterSync(publication);
                            if (syncData.ItemsToExport.Any() || syncData.ImportRequest.NeedsImport)
                                _notificationController.NotifyTextFragmentsChanged();
                        },
                        () =>
                            _logService.Warning(Tag, $"There is no publication with this LocalId. LocalId={publicationId}"));
            }
            catch (Exception e)
            {
                // Only errors classed as unknown are reported; every exception is rethrown
                // unchanged.
                if (e.IsUnknownError())
                    this.LogReport(e, $"Exception occurred during syncing text fragments for publication with localId = {publicationId}");
                throw;
            }
        }
        private TextFragmentSyncInfo PrepareDataToSync(ICoreConnection connection,  IPublication publication)
        {
            // Takes fragments with a positive EditTime. None at all are taken for manual,
            // local-only or sample publications, because those publication-level checks sit inside
            // the per-item filter. ToDictionary throws if two items share a SynchronizationId.
            var bookmarksToSyncDictionary = publication.Bookmarks
                .Where(x => x.EditTime > 0 && !publication.IsManual && !publication.IsLocalOnly && !publication.IsSample)
                .Select(CreateBookmarkSyncItem)
                .ToDictionary(x => x.SynchronizationId, x => x);

            // Non-ebooks give an empty quote dictionary; the cast relies on IsEbook meaning the
            // publication is an IEbook.
            var quotesToSyncDictionary = publication.IsEbook
                ? ((IEbook)publication).Quotes
                    .Where(x => x.EditTime > 0 && !publication.IsManual && !publication.IsLocalOnly && !publication.IsSample)
                    .Select(CreateQuoteSyncItem)
                    .ToDictionary(x => x.SynchronizationId, x => x)
                : new();

            // The id list starts with the publication's own synchronization id, then bookmark ids,
            // then quote ids; two bookmarks and one quote give four ids.
            var bookmarkIdInfo = publication
                .GenerateSynchronizationId()
                .AsEnumerable()
                .Concat(bookmarksToSyncDictionary.Keys)
                .Concat(quotesToSyncDictionary.Keys)
                .ToArray();

            var syncItemsId = connection.GetSyncList(bookmarkIdInfo, CustomSyncType.TextFragments);

            // Export ids the server returns that are not in the local dictionaries, such as the
            // publication's own id, are dropped by the ContainsKey filter.
            var bookmarksToExport = syncItemsId
                .ExportItems
                .Where(bookmarksToSyncDictionary.ContainsKey)
                .Select(b => bookmarksToSyncDictionary[b]);

            var quotesToExport = syncItemsId
                .ExportItems
                .Where(quotesToSyncDictionary.ContainsKey)
                .Select(q => quotesToSyncDictionary[q]);

            var importRequest = CreateImportRequest(syncItemsId);

            // ToList runs the lazy export queries once, so the later Any and ToList calls in
            // SyncTextFragment do not repeat the dictionary lookups.
            var itemsToExport = bookmarksToExport.Concat(quotesToExport).ToList();

            return new(importRequest, itemsToExport, itemsToExport.Select(x => x.UniqueName));
        }
        private BookmarkSyncItem CreateBookmarkSyncItem(IBookmark bookmark)
        {
            var bookmarkSyncItem =
                new BookmarkSyncItem(bookmark.RemoteId.ToString(), supportDictionaryInSyncItems: true)
                {
                    ModificationTimestamp = bookmark.EditTime,
                    Removed = bookmark.IsRemoved
                };

            // Removed bookmarks carry only id, timestamp and the removed flag; book, version and
            // position are filled only for live ones.
            if (bookmarkSyncItem.Removed)
                return bookmarkSyncItem;

            bookmarkSyncItem.BookId = bookmark.Publication.RemoteId;
            bookmarkSyncItem.BookVersion = bookmark.Publication.Version;
            bookmarkSyncItem.PositionInText = bookmark.TextStart;
            // A missing name is sent as an empty string.
            bookmarkSyncItem.BookmarkName = bookmark.Name.ValueOr(string.Empty);

            return bookmarkSyncItem;
        }
        private QuoteSyncItem CreateQuoteSyncItem(IQuote quote)
        {
            var bookmarkSyncItem =
                new QuoteSyncItem(quote.RemoteId.ToString(), supportDictionaryInSyncItems: true)
                {
                    ModificationTimestamp = quote.EditTime,
                    Removed = quote.IsRemoved
                };

            // As with bookmarks, removed quotes skip the book, position, text and colour fields.
            if (bookmarkSyncItem.Removed)
                return bookmarkSyncItem;

            bookmarkSyncItem.BookId = quote.Ebook.RemoteId;
            bookmarkSyncItem.BookVersion = quote.Ebook.Version;
            bookmarkSyncItem.PositionInText = quote.TextStart;
            bookmarkSyncItem.Text = quote.Content.ValueOr(string.Empty);
            // A quote with no colour is sent with "#02A276".
            bookmarkSyncItem.Color = quote.Color.ValueOr("#02A276");

            return bookmarkSyncItem;
        }

        /// <summary>
        /// Each server-encoded id is wrapped in a sync item only to obtain its UniqueName, which is
        /// then queued under the Bookmark or Quote type.
        /// </summary>
        private ImportRequest CreateImportRequest(SyncCustomListResp syncItemsId)
        {
            var importRequest = new ImportRequest();

            foreach(var b in syncItemsId.GetEncodedImportBookmarks())
                importRequest.add(new BookmarkSyncItem(b, supportDictionaryInSyncItems: true).UniqueName, CustomSyncType.Bookmark);

            foreach(var q in syncItemsId.GetEncodedImportQuotes())
                importRequest.add(new QuoteSyncItem(q, supportDictionaryInSyncItems: true).UniqueName, CustomSyncType.Quote);

            return importRequest;
        }
        private void ImportFromServer(ICoreConnection connection, ImportRequest importRequest, IPublication publication)
        {
            // Fetches the requested items from the server and hands them to the repository to
            // store against this publication.
            var forImport = connection.LoggedImport(importRequest);
            _textFragmentSyncRepository.ImportRemoteTextFragments(forImport, publication);
        }

        private void UpdateAfterSync(IPublication publication)
            => _textFragmentSyncRepository.UpdateAfterSync(publication);
    }
}
