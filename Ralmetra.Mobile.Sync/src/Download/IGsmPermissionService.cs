using System;

namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// Service (using internal cache and persistent storage) allowing to determinte whether publication content can be
/// downloaded using gsm connection
/// </summary>
public interface IGsmPermissionService
{
    /// <summary>
    /// Permits download on gsm connection, removing a restriction created by <see cref="RestrictDownloadToWifi"/> 
    /// </summary>
    /// <param name="localId">Publication's local identifier</param>
    void PermitOnGsmDownload(Guid localId);

    /// <summary>
    /// Restricts download only to wifi, removing a permission granted by <see cref="PermitOnGsmDownload"/>
    /// </summary>
    /// <param name="localId">Publication's local identifier</param>
    void RestrictDownloadToWifi(Guid localId);

    /// <summary>
    /// Consults a permission status for gsm for given publication
    /// </summary>
    /// <param name="localId">Publication's local identifier</param>
    /// <returns>True if there is an individual permission for given publication, false otherwise</returns>
    bool CanDownloadOnGsm(Guid localId);

    /// <summary>
    /// Clear gsm permissions.
    /// </summary>
    void ClearPermissions();
}
