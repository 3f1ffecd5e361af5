using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>
    /// Builds catalogue, core sync and resolver connections.
    /// </summary>
    public interface IConnectionFactory
    {
        ICatalogueConnection CreateCatalogue();
        ICoreConnection CreateCore();
        IResolverApi CreateResolver();
    }
}
