using Ralmetra.Core.Comm.Client.Http;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// The catalogue connection the Kindle feature uses (to the Kindle service's address).
/// </summary>
public interface IKindleCatalogueConnection : ICatalogueConnection
{
}
