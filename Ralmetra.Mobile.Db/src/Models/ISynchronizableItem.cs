/*
 * Read-only contract for persisted items kept in step with a remote copy: an edit time, an
 * optional last sync time, a remote Guid and a removal flag.
 */
using System;
using System.ComponentModel;
using Optional;

namespace Ralmetra.Mobile.Db.Models
{
    public interface ISynchronizableItem : IPersistedItem, INotifyPropertyChanged
    {
        long EditTime { get; }
        Option<long> LastSyncTime { get; }
        Guid RemoteId { get; }
        bool IsRemoved { get; }
    }
}
