/*
 * Callback signature, with no arguments, raised when a sync starts.
 */
namespace Ralmetra.Reader.Sync.Events
{
    public delegate void SyncStarted();
}
