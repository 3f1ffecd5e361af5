/*
 * Opens the HTTP stream for one audiobook file, resuming a partly downloaded file when possible.
 * ReceiveStream first asks the core service, as a logged-in user without stats, for the file's URL
 * and size, then makes sure the destination folder exists, adds a Range header when a partial file
 * is present and sends the request through one shared client. StartOffset and ContentLength are
 * set on each call, so they describe the most recent one.
 */
using Daltevan.DownloadManager;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Sync.Connection;
using Optional;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

public class AudioFileStreamReceiver : IDownloadStreamReceiver<AudioFileDownloadItem>
{
	public AudioFileStreamReceiver(IExtendedStorageManager storageManager, IConnectionFactory connectionFactory)
	{
		_storageManager = storageManager;
		_connectionFactory = connectionFactory;
	}

	public long? StartOffset { get; private set; }
	public long? ContentLength { get; private set; }

	private static HttpClient Client => LazyClient.Value;

	public async Task<System.IO.Stream> ReceiveStream(AudioFileDownloadItem downloadItem)
	{
		this.LogDebug($"ReceiveStream downloadItem .AudiobookRemoteId={downloadItem.AudiobookRemoteId} " +
		              $".FileIndex={downloadItem.FileIndex}");
		// Reset on each call; it stays 0 unless UpdateRangeHeaders finds an existing file.
		StartOffset = 0;

		try
		{
			var audioFileResponse = GetAudioFileMetadata(downloadItem);
			var request = new HttpRequestMessage(HttpMethod.Get, audioFileResponse.Url);

			EnsureDownloadDirectoryExists(downloadItem);

			UpdateRangeHeaders(request, downloadItem, audioFileResponse.DownloadSize);

			var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
			if (!response.IsSuccessStatusCode)
			{
				using (response)
				{
					// EnsureSuccessStatusCode throws inside the using block, so the failed
					// response is disposed as the exception leaves.
					response.EnsureSuccessStatusCode();
				}
			}

			return await response.Content.ReadAsStreamAsync();
		}
		catch (Exception e) when (e.IsUnknownError())
		{
			this.LogReport(e, "ReceiveStream - unable to start download audio files");

			throw;
		}
	}

	private Core.Comm.Packets.Responses.Audio.AudioFileResponse GetAudioFileMetadata(AudioFileDownloadItem downloadItem)
	{
		var audioFileResponse = _connectionFactory.AsLoggedUser(connection
				=> connection.GetAudioFile(downloadItem.AudiobookRemoteId, downloadItem.FileIndex),
			false);

		// Must be set before UpdateRangeHeaders, which compares the existing file's size with it.
		ContentLength = audioFileResponse.DownloadSize;

		this.LogDebug($"GetAudioFileMetadata {nameof(ContentLength)} is {ContentLength}");

		return audioFileResponse;
	}

	private void EnsureDownloadDirectoryExists(AudioFileDownloadItem downloadItem)
	{
		System.IO.Path.GetDirectoryName(downloadItem.DestinationFileName)
			.SomeNotNull()
			.MatchSome(outputDir =>
			{
				if (System.IO.Directory.Exists(outputDir)) return;

				this.LogDebug("EnsureDownloadDirectoryExists creating directory " + outputDir);

				System.IO.Directory.CreateDirectory(outputDir);
			});
	}

	private void UpdateRangeHeaders(HttpRequestMessage request, AudioFileDownloadItem downloadItem,
		long downloadSize)
	{
		// No file means a fresh download: no Range header, StartOffset stays 0 and Size is not
		// touched.
		if (!_storageManager.FileExists(downloadItem.DestinationFileName))
		{
			return;
		}

		var dstFileSize = _storageManager.FileSize(downloadItem.DestinationFileName);
		downloadItem.Size = downloadSize;

		this.LogDebug($"UpdateRangeHeaders file {downloadItem.DestinationFileName} " +
		              $"already exists with size={dstFileSize}");

		// Example with DownloadSize 10000: a 4000-byte file sends Range: bytes=4000- and
		// StartOffset becomes 4000; a 10000-byte file sends no Range but StartOffset is still
		// 10000; an empty file starts from 0.
		if (dstFileSize != 0 && dstFileSize != ContentLength)
		{
			this.LogDebug($"UpdateRangeHeaders setting Range: bytes={dstFileSize}-");
			request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(dstFileSize, null);
		}

		StartOffset = dstFileSize;
	}

	private readonly IExtendedStorageManager _storageManager;
	private readonly IConnectionFactory _connectionFactory;

	private static readonly Lazy<HttpClient> LazyClient = new(() =>
		HttpHandlerFactory.CreateClient(HttpHandlerKind.GeneralFast));
}
