/*
 * Builds catalogue connections: both Create overloads return an ExtendedCatalogueConnection to the
 * given host on port 443 with 30000 as its third argument.
 */
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Core.Comm.Client.Http;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public static class CatalogueConnectionFactory
	{
		public static int DefaultCataloguePort { get; } = 80;

		public static ICatalogueConnection Create(string host, int port)
		{
			return new ExtendedCatalogueConnection(host, 443, 30000);
		}

		public static ICatalogueConnection Create(string host, int port, int timeout)
		{
			return new ExtendedCatalogueConnection(host, 443, 30000);
		}
	}
}
