using System;
using System.ComponentModel;
using Optional;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// When the shelves, the trash and the available formats were last synchronised; none means never.
    /// </summary>
    public interface ISyncDates : IConfigItem, INotifyPropertyChanged
    {
        Option<DateTimeOffset> LastShelvesSync { get; }

        Option<DateTimeOffset> LastTrashSync { get; }

        Option<DateTimeOffset> LastFormatsSync { get; }

        void UpdateShelvesSyncDate(DateTimeOffset syncTime);

        void UpdateTrashSyncDate(DateTimeOffset syncTime);

        void UpdateLastFormatsSyncDate(DateTimeOffset syncTime);

        void RestoreDefault();
    }
}
