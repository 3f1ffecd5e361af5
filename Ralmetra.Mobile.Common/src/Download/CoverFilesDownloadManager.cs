using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Daltevan.DownloadManager;

namespace Ralmetra.Mobile.Common.Download
{
    /// <summary>
    /// Downloads cover images one after another (a plain GET), writing the chunks to a ".part" file
    /// beside the cover file, which replaces the cover when the download is complete. A failed or
    /// cancelled download leaves the old cover and drops the part file.
    /// </summary>
    public class CoverFilesDownloadManager : BaseFileDownloadManager<CoverFileDownloadItem>, ICoverFilesDownloadManager
    {
        private readonly IStorageManager _storageManager;
        private readonly StreamReceiver _streamReceiver = new StreamReceiver();
        private readonly ConcurrentDictionary<CoverFileDownloadItem, Stream> _openStreams = new ConcurrentDictionary<CoverFileDownloadItem, Stream>();
        private readonly Subject<CoverFileDownloadItem> _downloadFinished = new Subject<CoverFileDownloadItem>();

        public CoverFilesDownloadManager(IStorageManager storageManager) : base(new ListQueueManager<CoverFileDownloadItem>())
        {
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        }

        public IObservable<CoverFileDownloadItem> ObserveOnItemDownloadFinished() => _downloadFinished.AsObservable();

        protected override IDownloadStreamReceiver<CoverFileDownloadItem> OnDownloadStreamRequested(CoverFileDownloadItem downloadItem) => _streamReceiver;

        public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
        {
            if (e.DownloadItem is CoverFileDownloadItem item)
            {
                _openStreams[item].Write(e.ChunkBuffer, 0, e.ChunkLength);
            }

            return Task.CompletedTask;
        }

        protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<CoverFileDownloadItem> e)
        {
            var directory = Path.GetDirectoryName(e.DownloadItem.DestinationFileName);
            if (!string.IsNullOrEmpty(directory) && !_storageManager.DirectoryExists(directory))
            {
                _storageManager.CreateDirectory(directory);
            }
        }

        protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
        {
            if (e.DownloadItem is CoverFileDownloadItem item)
            {
                _openStreams.TryAdd(item, _storageManager.OpenFileWrite(PartFile(item)));
            }
        }

        protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<CoverFileDownloadItem> e)
        {
            var item = e.DownloadItem;
            CloseFileStream(item);
            if (_storageManager.FileExists(item.DestinationFileName))
            {
                _storageManager.DeleteFile(item.DestinationFileName);
            }

            _storageManager.MoveFile(PartFile(item), item.DestinationFileName);
            _downloadFinished.OnNext(item);
        }

        protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<CoverFileDownloadItem> e) => Discard(e.DownloadItem);

        protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<CoverFileDownloadItem> e) => Discard(e.DownloadItem);

        private void Discard(CoverFileDownloadItem item)
        {
            CloseFileStream(item);
            if (_storageManager.FileExists(PartFile(item)))
            {
                _storageManager.DeleteFile(PartFile(item));
            }
        }

        private void CloseFileStream(CoverFileDownloadItem item)
        {
            if (_openStreams.TryRemove(item, out var stream))
            {
                stream.Dispose();
            }
        }

        private static string PartFile(CoverFileDownloadItem item) => item.DestinationFileName + ".part";

        /// <summary>
        /// A plain GET of the cover through the cover handler, with no resume.
        /// </summary>
        private sealed class StreamReceiver : IDownloadStreamReceiver<CoverFileDownloadItem>
        {
            private readonly Lazy<HttpClient> _client = new Lazy<HttpClient>(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.BookCover));

            public long? ContentLength => null;

            public long? StartOffset => null;

            public async Task<Stream> ReceiveStream(CoverFileDownloadItem source)
            {
                var response = await _client.Value.GetAsync(source.SourceUri, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
        }
    }
}
