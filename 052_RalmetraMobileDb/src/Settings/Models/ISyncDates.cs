using System;
using System.ComponentModel;
using Optional;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// When the shelves and the trash were last synchronised; none means never.
    /// </summary>
    public interface ISyncDates : IConfigItem, INotifyPropertyChanged
    {
        Option<DateTimeOffset> LastShelvesSync { get; }

        Option<DateTimeOffset> LastTrashSync { get; }

        void UpdateShelvesSyncDate(DateTimeOffset syncTime);

        void UpdateTrashSyncDate(DateTimeOffset syncTime);

        void RestoreDefault();
    }
}
