using Daltevan.DownloadManager;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Sync.Download.Cover;

/// <summary>
/// Plain GET for a cover with no resume support: both offset and length are unknown.
/// </summary>
internal class CoverHttpStreamReceiver : IDownloadStreamReceiver<CoverDownloadItem>
{
	private static HttpClient HttpClient => Client.Value;

	public long? ContentLength => null;
	public long? StartOffset => null;

	public async Task<Stream> ReceiveStream(CoverDownloadItem source)
	{
		// A non-success response status fails the request, so an error body is never streamed like image data.
		var result = await HttpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, source.SourceUri), HttpCompletionOption.ResponseHeadersRead);
		result.EnsureSuccessStatusCode();
		return await result.Content.ReadAsStreamAsync();
	}

	private static readonly Lazy<HttpClient> Client = new(() =>
		HttpHandlerFactory.CreateClient(HttpHandlerKind.BookCover));
}
