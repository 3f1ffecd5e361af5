/*
 * Builds the catalogue, core and resolver connections from the injected settings. The constructor
 * also writes static values on SslCoreWrapper, CoreWrapper and CatalogueConnection, so creating a
 * factory changes them for every wrapper in the process. The catalogue and core connections each
 * take the server address apart into host and port, with a different default port for each.
 */
using System;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Sync;

namespace Ralmetra.Kindle.Sync
{
    public class ConnectionFactory : IConnectionFactory
    {
        private const int DefaultCataloguePort = 443;
        private const int DefaultSyncPort = 80;
        private const int SslSyncPortOffset = 363;
        private const string DefaultCoreUrl = "/svc/sync/core.aspx";

        private readonly IConnectionSettings _connectionSettings;

        public ConnectionFactory(IConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));

            // These are static assignments, so every new factory writes them again process-wide.
            SslCoreWrapper.SSL_PORT_OFFSET = SslSyncPortOffset;
            CoreWrapper.CoreUrl = DefaultCoreUrl;
            CatalogueConnection.UseSsl = AppConstants.UseSsl;
        }

        public ICatalogueConnection CreateCatalogue()
        {
            // Only the port is taken from the server address, defaulting to 443; the URL comes
            // from CatalogueServiceUrl.
            return new CatalogueConnectionNew(_connectionSettings.CatalogueServiceUrl, SplitAddress(_connectionSettings.ServerAddress, DefaultCataloguePort).Port);
        }

        public ICoreConnection CreateCore()
        {
            // For example, "host:8080" gives ("host", 8080), and "host" alone gives ("host", 80).
            var (host, port) = SplitAddress(_connectionSettings.ServerAddress, DefaultSyncPort);
            // AppConstants.UseSsl chooses the wrapper type, the same flag the constructor copies
            // into CatalogueConnection.UseSsl.
            return AppConstants.UseSsl ? new SslCoreWrapper(host, port) : new CoreWrapper(host, port);
        }

        /// <summary>
        /// A server address may name its port ("host:port", as a local service's resolver answers);
        /// without one the default port is used.
        /// </summary>
        private static (string Host, int Port) SplitAddress(string address, int defaultPort)
        {
            var colon = address.LastIndexOf(':');
            return colon > 0 && int.TryParse(address.Substring(colon + 1), out var port)
                ? (address.Substring(0, colon), port)
                : (address, defaultPort);
        }

        public IResolverApi CreateResolver()
        {
            // The resolver client gets basic authentication from the settings' two resolver
            // parameters.
            var resolver = new Api.Auth.Client.ResolverClient(_connectionSettings.ResolverClientUrl)
                .WithBasicAuthentication(_connectionSettings.ResolverClientAParam, _connectionSettings.ResolverClientBParam);
            return resolver;
        }
    }
}
