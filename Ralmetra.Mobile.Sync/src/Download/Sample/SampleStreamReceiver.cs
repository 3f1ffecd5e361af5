/*
 * Opens the HTTP response body of a sample download item as a stream and records its offset and
 * length for the download manager.
 */
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Sync.Download.Sample;

internal class SampleStreamReceiver : IDownloadStreamReceiver<SampleDownloadItem>
{
    /// <summary>
    /// A single HttpClient, created on first use, is shared by all receivers.
    /// </summary>
    private static readonly Lazy<HttpClient> Client =
        new Lazy<HttpClient>(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.Default));

    private static HttpClient HttpClient => Client.Value;

    public long? ContentLength { get; private set; }

    public long? StartOffset { get; private set; }

    public async Task<Stream?> ReceiveStream(SampleDownloadItem source)
    {
        var requestMessage = new HttpRequestMessage(HttpMethod.Get, source.SourceUri);

        HttpResponseMessage response = await HttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead);
        // On a non-success status it returns null and leaves the offset and length unchanged.
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        Stream stream = await response.Content.ReadAsStreamAsync();
        StartOffset   = 0;
        // A download always starts at offset zero; ContentLength is null when the response has no
        // length header.
        ContentLength = response.Content.Headers.ContentLength;
        return stream;
    }
}
