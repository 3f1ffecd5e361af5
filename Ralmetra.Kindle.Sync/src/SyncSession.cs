/*
 * Runs one sync session over a core connection. GetNewBooksAsync lists the server's documents
 * once, turns each into a BookMeta, queues missing covers, notifies the manager and records the
 * book's id. CloseSessionAsync sends those ids, together with the removed ids, as the logout
 * confirmation and then disconnects. GetContentStreamAsync lists the books first if that has not
 * happened yet, then reads the book's part metadata to find the download URL. The manager's
 * SyncSemaphore guards the listed flag, and every server call goes through the manager's
 * PerformConnectionAction.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Kindle.Common.Download;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Tools;
using Ralmetra.Kindle.Sync.Extensions;
using Ralmetra.Kindle.Utils.Client.Extensions;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.Sync
{
    internal class SyncSession : ISyncSession, IDisposable
    {
        #region fields

        private readonly SyncManager _manager;
        private readonly IBooksStorage _storage;
        private readonly ICoreConnection _connection;
        private readonly ICoverDownloadService _coverDownloadService;
        private readonly SessionData _data;
        /// <summary>
        /// These ids are passed unchanged into the logout confirmation when the session closes.
        /// </summary>
        private readonly long[] _removedIds;

        /// <summary>
        /// Set once, inside the semaphore, by the first GetNewBooksAsync call; any later call
        /// throws.
        /// </summary>
        private bool _docsWereListed;
        /// <summary>
        /// Holds every listed book, including ones already downloaded before, and is confirmed to
        /// the server on close.
        /// </summary>
        private readonly List<PublicationId> _downloaded = new List<PublicationId>();
        private readonly HttpClient client = new HttpClient();

        #endregion

        internal SyncSession(SyncManager manager, IBooksStorage storage, ICoreConnection connection, ICoverDownloadService coverDownloadService, SessionData data, long[] removedIds)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _coverDownloadService = coverDownloadService ?? throw new ArgumentNullException(nameof(coverDownloadService));
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _removedIds = removedIds ?? throw new ArgumentNullException(nameof(removedIds));
        }

        #region ISyncSession implementation

        SessionData ISyncSession.Session => _data;

        async Task<BookMeta[]> ISyncSession.GetNewBooksAsync()
        {
            this.LogTrace($"Downloading books meta in session {_data.SessionId}");

            // The semaphore covers only the check and set of the flag, so the network listing
            // below runs without holding it.
            await _manager.SyncSemaphore.WaitAsync();
            try
            {
                if (_docsWereListed)
                {
                    throw new InvalidOperationException("GetNewBooksAsync was already called in this sync session");
                }

                _docsWereListed = true;
            }
            finally
            {
                _manager.SyncSemaphore.Release();
            }

            var docs = await _manager.PerformConnectionAction(
                async () => await _connection.Async(c => c.ListDocuments(new List<AbstractQueryFilter>())));

            var models = new List<BookMeta>(docs.Count);

            this.LogDebug($"got meta for {docs.Count} books from server");

            // The priority increases only for books whose cover is missing. For example, with
            // books A (cover stored), B and C, B is queued with 0 and C with 1.
            var priority = 0;
            // Items that are not UnlimitedDocumentListItem are skipped, although docs.Count in the
            // log and the capacity counts them.
            foreach (var item in docs.OfType<UnlimitedDocumentListItem>())
            {
                var model = new BookMeta
                {
                    AvailableVersion = item.Version,
                    Id = item.Id,
                    Title = item.Name,
                    Author = item.Publisher,
                    WordCount = item.WordsCount,
                    RemoteCoverUrl = item.CoverUrl,
                    Kf8TextLength = null,
                    Mobi6TextLength = 0,
                    TextLengthDetected = false,
                    DeviceStatus = DeviceBookStatus.ExistingOnDeviceNoFormat,
                    WasDownloaded = item.IsAlreadyDownloaded
                };

                this.LogDebug($"got item Title={item.Name}, Id={item.Id}, WasDownloaded={item.IsAlreadyDownloaded}");

                var pubId = model.ToPublicationId();

                if (!_storage.CoverIsStored(model.Id))
                {
                    _coverDownloadService.Enqueue(model, priority++);
                }

                models.Add(model);
                _downloaded.Add(pubId);

                // The notification is awaited for each book in turn, so the manager sees books in
                // the server's order.
                await _manager.NotifyNewBookAsync(model);
            }

            return models.ToArray();
        }

        async Task ISyncSession.CloseSessionAsync()
        {
            await _manager.PerformConnectionAction(async () =>
            {
                // A copy of the list is sent, so later changes to _downloaded do not affect this
                // call.
                await _connection.Async(c => c.LogoutConfirmed(_downloaded.ToList(), _removedIds));
            });

            _connection.Disconnect();
        }

        async Task<Stream> ISyncSession.GetContentStreamAsync(PublicationId book)
        {
            if (book == null)
            {
                throw new ArgumentNullException(nameof(book));
            }

            // This triggers the listing if needed, which also fills _downloaded before any content
            // is fetched.
            if (!_docsWereListed)
            {
                this.LogWarning("GetNewBooksAsync was not yet called in this SyncSession");
                await ((ISyncSession)this).GetNewBooksAsync();
            }

            // The request asks for the full requested version with no current version, and
            // AddWholePart asks for the whole document.
            var partsReq = new DocPartsRequest
            {
                DocumentId = book.DocumentId,
                GetMiniature = false,
                MetadataOnly = false,
                RequestedVersion = book.Version,
                CurrentVersion = -1
            };

            partsReq.AddWholePart();

            var conn = await _manager.PerformConnectionAction(
                async () => await _connection.Async(c => c.GetDocumentPart(partsReq)));

            using var reader = new BinaryReader(conn.DataStream);
#pragma warning disable S3246 // Generic type parameter variance should be used when possible
            var metadata = (DocMetadata)MetadataReader.read(reader, 9);
#pragma warning restore S3246 // Generic type parameter variance should be used when possible
            // Single throws unless exactly one URL reference of the book-source type is present.
            var listPart = metadata.Items.OfType<UrlContentRef>().Single(c => c.FileMeta.FileType == DocumentContentType.BOOK_SOURCE);

            // Only the metadata is read from the part stream; the reader is disposed on return,
            // and the content is fetched from the URL.
            return new RemoteResourceStream(listPart.Url, listPart.DownloadSize);
        }

        #endregion

        void IDisposable.Dispose()
        {
            _connection.Disconnect();
            // The connection is disconnected first and then disposed.
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Runs synchronous connection calls on the thread pool through Task.Run, so their exceptions
    /// surface when the task is awaited.
    /// </summary>
    internal static class TaskUtils
    {
        public static Task Async(this ICoreConnection conn, Action<ICoreConnection> action) => Task.Run(() => action(conn));

        public static Task<TRes> Async<TRes>(this ICoreConnection conn, Func<ICoreConnection, TRes> action) => Task.Run(() => action(conn));
    }
}
