namespace Ralmetra.Mobile.Db.Unlimited.Models
{
    /// <summary>
    /// What the stored unlimited subscription allows now (UnlimitedInfo.GetUnlimitedAccess).
    /// </summary>
    public enum UnlimitedAccess
    {
        Valid,
        OfflineValid,
        OfflineExpired,
        Expired,
        Revoked,
        NeedSync,
        Library,
        All
    }
}
