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
        FULL,
        // Spellings the older app's screens (Ralmetra) use, and two states they check that
        // GetUnlimitedAccess gives none of.
        None = NONE,
        NoData = NONE,
        SyncRequired = NEED_SYNC,
        MaybeInvalid = READ_ONLY,
        WordLimitExceed = FULL + 1,
        AccountDataIncorrect = FULL + 2
    }
}
