namespace Ralmetra.Reader.Sync.Events
{
    /// <summary>
    /// The end of a sync: its last state (Finally, Aborted or Failed) and the error of a failed one.
    /// </summary>
    public class SyncEndedEventArgs : SyncStateEventArgs
    {
    }
}
