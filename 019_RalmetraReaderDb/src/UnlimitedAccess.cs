namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Access levels, ordered from none to full.
    /// </summary>
    public enum UnlimitedAccess
    {
        NONE,
        NEED_SYNC,
        NEEDS_RESTART,
        READ_ONLY,
        DOWNLOAD_ONLY,
        FULL
    }
}
