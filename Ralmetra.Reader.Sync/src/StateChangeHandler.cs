/*
 * Callback signature that receives SyncStateEventArgs when the sync state changes.
 */
using Ralmetra.Reader.Sync.Events;

namespace Ralmetra.Reader.Sync
{
    public delegate void StateChangeHandler(SyncStateEventArgs e);
}
