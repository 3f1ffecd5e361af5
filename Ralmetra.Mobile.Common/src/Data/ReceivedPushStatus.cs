namespace Ralmetra.Mobile.Common.Data
{
    public enum ReceivedPushStatus
    {
        Shown,
        SyncRequested,
        Invalid,
        InvalidJson,
    }
}
