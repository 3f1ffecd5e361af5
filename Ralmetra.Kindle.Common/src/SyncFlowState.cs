namespace Ralmetra.Kindle.Common
{
    /// <summary>
    /// How a pass of SynchronizationFlow ended. IOError, SyncError, NetworkError and
    /// UnlDeviceLimitReached are also the keys of their messages in Resources.Errors.
    /// </summary>
    public enum SyncFlowState
    {
        Unknown,
        LoginRequired,
        UserDataUpdated,
        BookSelectionRequired,
        Finished,
        NetworkError,
        IOError,
        SyncError,
        UnlDeviceLimitReached
    }
}
