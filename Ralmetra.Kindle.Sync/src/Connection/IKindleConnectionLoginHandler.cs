using Ralmetra.Core.Comm.Client;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// Connection logging utility
/// </summary>
public interface IKindleConnectionLoginHandler
{
    /// <summary>
    /// Login with reporting device state without any reading stats on server connection
    /// </summary>
    void LoginWithoutStats(ICoreConnection connection);

    /// <summary>
    /// Login with reporting device state and reading stats on server connection
    /// </summary>
    void LoginWithStats(ICoreConnection connection);
}
