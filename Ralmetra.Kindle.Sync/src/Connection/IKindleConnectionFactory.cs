using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// Kindle connection factory class
/// </summary>
public interface IKindleConnectionFactory
{
    /// <summary>
    /// Create and return core connection instance.
    /// </summary>
    ICoreConnection CreateCore();

    /// <summary>
    /// Create and return catalogue connection instance.
    /// </summary>
    ICatalogueConnection CreateCatalogue();

    /// <summary>
    /// Method is opening new connections and call logged user
    /// </summary>
    /// <param name="doAction">Action method that have to be performed after opening connection</param>
    /// <typeparam name="T">Type of returned object</typeparam>
    /// <returns>Result of type T given on entry</returns>
    T AsLoggedUser<T>(Func<ICoreConnection, T> doAction);
}
