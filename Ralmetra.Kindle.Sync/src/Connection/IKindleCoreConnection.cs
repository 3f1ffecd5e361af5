using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// The core connection the Kindle feature uses (to the Kindle service's address).
/// </summary>
public interface IKindleCoreConnection : ICoreConnection
{
}
