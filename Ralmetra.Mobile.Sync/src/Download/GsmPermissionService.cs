namespace Ralmetra.Mobile.Sync.Download;

/// <summary>
/// The publications allowed to download over a mobile (GSM) connection, one by one, kept while the
/// app runs.
/// </summary>
public class GsmPermissionService : IGsmPermissionService
{
    private readonly HashSet<Guid> _permitted = new();

    public void PermitOnGsmDownload(Guid localId)
    {
        lock (_permitted)
        {
            _permitted.Add(localId);
        }
    }

    public void RestrictDownloadToWifi(Guid localId)
    {
        lock (_permitted)
        {
            _permitted.Remove(localId);
        }
    }

    public bool CanDownloadOnGsm(Guid localId)
    {
        lock (_permitted)
        {
            return _permitted.Contains(localId);
        }
    }

    public void ClearPermissions()
    {
        lock (_permitted)
        {
            _permitted.Clear();
        }
    }
}
