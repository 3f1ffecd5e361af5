namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// Kindle connection settings
/// </summary>
public interface IKindleConnectionSettings
{
    /// <summary>
    /// Core server address
    /// </summary>
    string ServerAddress { get; }

    /// <summary>
    /// Core server port
    /// </summary>
    int ServerPort { get; }

    /// <summary>
    /// Url address of catalogue service
    /// </summary>
    string CatalogueServiceUrl { get; }
}
