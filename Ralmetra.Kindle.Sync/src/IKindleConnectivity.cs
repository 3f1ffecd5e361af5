namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle - connectivity checker
/// </summary>
public interface IKindleConnectivity
{
    /// <summary>
    /// Is device connected
    /// </summary>
    bool IsConnected { get; }
}
