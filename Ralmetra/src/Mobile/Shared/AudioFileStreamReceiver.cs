using System;
using System.Net.Http;
using Daltevan.DownloadManager;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// Opens the source of one audiobook file of the older app's download manager over HTTP,
    /// continuing a part already on disk.
    /// </summary>
    public class AudioFileStreamReceiver : HttpResumingStreamReceiver<AudioFileDownloadItem>
    {
        private static readonly Lazy<HttpClient> LazyClient = new Lazy<HttpClient>(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.Download));

        private readonly IStorageManager _storageManager;

        public AudioFileStreamReceiver(IStorageManager storageManager)
        {
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        }

        protected override IStorageManager Storage => _storageManager;

        protected override HttpClient Client => LazyClient.Value;

        protected override long FullSize(AudioFileDownloadItem source) => source.Size;
    }
}
