using System.Collections.Concurrent;
using System.Net.Http;
using Daltevan.DownloadManager;
using Optional;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Download.Cover;

/// <summary>
/// Downloads Kindle cover miniatures one after another (a plain GET through the cover download
/// client), writing the chunks to the item's temp file; when done the file is converted and moved
/// over the cover file. A failed or cancelled download leaves the old cover and drops the temp file.
/// </summary>
public class KindleCoversDownloadManager : BaseFileDownloadManager<KindleCoverDownloadItem>
{
    private readonly IKindleExtendedStorageManager _storageManager;
    private readonly IKindleCoverConverter _coverConverter;
    private readonly StreamReceiver _streamReceiver;
    private readonly ConcurrentDictionary<KindleCoverDownloadItem, Stream> _openStreams = new();

    public KindleCoversDownloadManager(IContainer container) : base(new ListQueueManager<KindleCoverDownloadItem>())
    {
        if (container == null) throw new ArgumentNullException(nameof(container));

        _storageManager = container.Resolve<IKindleExtendedStorageManager>();
        _coverConverter = container.Resolve<IKindleCoverConverter>();
        _streamReceiver = new StreamReceiver(container.Resolve<IKindleHttpHandlerFactory>());
    }

    protected override IDownloadStreamReceiver<KindleCoverDownloadItem> OnDownloadStreamRequested(KindleCoverDownloadItem downloadItem) => _streamReceiver;

    public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
    {
        if (e.DownloadItem is KindleCoverDownloadItem item)
        {
            _openStreams[item].Write(e.ChunkBuffer, 0, e.ChunkLength);
        }

        return Task.CompletedTask;
    }

    protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<KindleCoverDownloadItem> e)
    {
        try
        {
            Path.GetDirectoryName(e.DownloadItem.DestinationFileName).SomeNotNull()
                .Filter(directory => !_storageManager.DirectoryExists(directory))
                .MatchSome(_storageManager.CreateDirectory);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, $"{nameof(OnItemDownloadStarted)} exception");
        }
    }

    protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
    {
        if (e.DownloadItem is KindleCoverDownloadItem item)
        {
            _openStreams.TryAdd(item, _storageManager.OpenFileWrite(item.TempDestinationFileName));
        }
    }

    protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<KindleCoverDownloadItem> e)
    {
        var item = e.DownloadItem;
        try
        {
            CloseFileStream(item);
            _storageManager.TryDeleteFile(item.DestinationFileName);
            var converted = _coverConverter.Convert(item.TempDestinationFileName).GetAwaiter().GetResult();
            _storageManager.MoveFileWithStreams(converted, item.DestinationFileName);
            if (converted != item.TempDestinationFileName)
            {
                _storageManager.TryDeleteFile(item.TempDestinationFileName);
            }
        }
        catch (Exception ex)
        {
            this.LogReport(ex, $"{nameof(OnItemDownloadFinished)} exception");
        }
    }

    protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<KindleCoverDownloadItem> e) => Discard(e.DownloadItem);

    protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<KindleCoverDownloadItem> e) => Discard(e.DownloadItem);

    private void Discard(KindleCoverDownloadItem item)
    {
        try
        {
            CloseFileStream(item);
            _storageManager.TryDeleteFile(item.TempDestinationFileName);
        }
        catch (Exception ex)
        {
            this.LogReport(ex, $"{nameof(Discard)} exception");
        }
    }

    private void CloseFileStream(KindleCoverDownloadItem item)
    {
        if (_openStreams.TryRemove(item, out var stream))
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// A plain GET of the cover, with no resume: its length and offset are not known beforehand.
    /// </summary>
    private sealed class StreamReceiver : IDownloadStreamReceiver<KindleCoverDownloadItem>
    {
        private readonly Lazy<HttpClient> _client;

        public StreamReceiver(IKindleHttpHandlerFactory httpHandlerFactory)
        {
            _client = new Lazy<HttpClient>(httpHandlerFactory.CreateCoverDownloadClient);
        }

        public long? ContentLength => null;

        public long? StartOffset => null;

        public async Task<Stream> ReceiveStream(KindleCoverDownloadItem source)
        {
            var response = await _client.Value.GetAsync(source.SourceUri, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }
    }
}
