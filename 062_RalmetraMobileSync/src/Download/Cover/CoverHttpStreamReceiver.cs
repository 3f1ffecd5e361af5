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
		// The response status is not checked, so an error body is streamed like image data.
		var result = await HttpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, source.SourceUri), HttpCompletionOption.ResponseHeadersRead);
		return await result.Content.ReadAsStreamAsync();
	}

	private static readonly Lazy<HttpClient> Client = new(() =>
		HttpHandlerFactory.CreateClient(HttpHandlerKind.BookCover));
}
