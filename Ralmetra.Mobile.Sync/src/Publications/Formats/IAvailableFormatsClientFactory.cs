using Ralmetra.Core.Api3.AvailableFormats.Client;

namespace Ralmetra.Mobile.Sync.Publications.Formats;

/// <summary>
/// Interface of factory class for create client for getting information about available formats
/// </summary>
public interface IAvailableFormatsClientFactory
{
    /// <summary>
    /// Creates client for getting information about available formats
    /// </summary>
    /// <returns>Client for getting information about available formats</returns>
    IAvailableFormatsClient CreateClient();
}
