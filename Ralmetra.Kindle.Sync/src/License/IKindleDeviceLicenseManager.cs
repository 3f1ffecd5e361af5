using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Sync.License;

/// <summary>
/// Kindle device license manager
/// </summary>
public interface IKindleDeviceLicenseManager
{
    /// <summary>
    /// Update publication license
    /// </summary>
    /// <param name="publicationsOnDevice">Updating publications</param>
    void UpdateLicense(IList<IKindlePublicationOnDevice> publicationsOnDevice);
}
