/*
 * Callback signature, with no arguments, raised when a sync is aborted.
 */
namespace Ralmetra.Reader.Sync
{
    public delegate void SyncAbortHandler();
}
