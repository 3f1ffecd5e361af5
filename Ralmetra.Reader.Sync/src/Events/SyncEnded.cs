/*
 * Callback signature that receives SyncEndedEventArgs when a sync ends.
 */
namespace Ralmetra.Reader.Sync.Events
{
    public delegate void SyncEnded(SyncEndedEventArgs args);
}
