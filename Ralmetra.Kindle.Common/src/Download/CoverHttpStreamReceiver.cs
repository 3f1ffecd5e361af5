using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Common.Download
{
	public class CoverHttpStreamReceiver : IDownloadStreamReceiver<CoverDownloadItem>
	{
		/// <summary>
		/// A single shared HttpClient is used for every cover and is never disposed.
		/// </summary>
		private static readonly Lazy<HttpClient> Client = new Lazy<HttpClient>(() => new HttpClient());

		/// <summary>
		/// Null length and offset mean the size is unknown and the download always starts from the
		/// beginning.
		/// </summary>
		public long? ContentLength => null;
		public long? StartOffset => null;

		private static HttpClient HttpClient => Client.Value;

		public async Task<Stream> ReceiveStream(CoverDownloadItem source)
		{
			// ResponseHeadersRead returns as soon as headers arrive so the body can be streamed;
			// a non-success status code raises an exception instead of returning the body.
			var response = await HttpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, source.SourceUri), HttpCompletionOption.ResponseHeadersRead);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync();
		}
	}
}
