using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Daltevan.DownloadManager
{
    /// <summary>
    /// Opens an item's source over HTTP (GET of its address). A part already on disk is continued:
    /// the request asks for the bytes after it, and StartOffset says where the answer starts (0 when
    /// the server sends the whole file). ContentLength is the full size of the file; the item's
    /// FullSize stands in when the answer does not give it.
    /// </summary>
    public abstract class HttpResumingStreamReceiver<T> : IDownloadStreamReceiver<T> where T : IFileDownloadItem
    {
        public long? ContentLength { get; private set; }

        public long? StartOffset { get; private set; }

        protected abstract IStorageManager Storage { get; }

        protected abstract HttpClient Client { get; }

        protected abstract long FullSize(T source);

        public async Task<Stream> ReceiveStream(T source)
        {
            if (source == null) throw new System.ArgumentNullException(nameof(source));

            long onDisk = Storage.FileExists(source.DestinationFileName) ? Storage.FileSize(source.DestinationFileName) : 0;
            var request = new HttpRequestMessage(HttpMethod.Get, source.SourceUri);
            if (onDisk > 0 && onDisk < FullSize(source))
            {
                request.Headers.Range = new RangeHeaderValue(onDisk, null);
            }

            var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            bool continued = response.StatusCode == HttpStatusCode.PartialContent;
            StartOffset = continued ? onDisk : 0;
            ContentLength = continued
                ? response.Content.Headers.ContentRange?.Length ?? FullSize(source)
                : response.Content.Headers.ContentLength ?? FullSize(source);
            return await response.Content.ReadAsStreamAsync();
        }
    }
}
