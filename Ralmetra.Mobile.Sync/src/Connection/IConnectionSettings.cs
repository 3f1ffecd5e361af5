/*
 * Read-only settings for the resolver client, the server address, port and certificate name, and
 * the catalogue service URL.
 */
namespace Ralmetra.Mobile.Sync.Connection;

public interface IConnectionSettings
{
    string ResolverClientUrl { get; }

    string ResolverClientAParam { get; }

    string ResolverClientBParam { get; }

    string ServerAddress { get; }

    int ServerPort { get; }

    string ServerCertName { get; }

    string CatalogueServiceUrl { get; }
}
