/*
 * Creates the HTTP client for cover downloads and the remote stream handler.
 */
using System.Net.Http;

namespace Ralmetra.Kindle.Common
{
	public interface IKindleHttpHandlerFactory
	{
		HttpClient CreateCoverDownloadClient();
		HttpMessageHandler CreateKindleRemoteStreamHandler();
	}
}
