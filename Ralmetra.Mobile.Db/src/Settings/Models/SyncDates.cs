using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Optional;
using PropertyChanged;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// Single record (key 1) with the last sync times; null means that area never synced.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class SyncDates : RealmObject, ISyncDates, IImportSyncDates
    {
        public const int SyncDatesId = 1;

        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; } = SyncDatesId;

        [DoNotNotify]
        public DateTimeOffset? LastShelvesSyncValue { get; set; }

        [DoNotNotify]
        public DateTimeOffset? LastTrashSyncValue { get; set; }

        [DoNotNotify]
        public DateTimeOffset? LastFormatsSyncValue { get; set; }

        public Option<DateTimeOffset> LastShelvesSync => LastShelvesSyncValue.ToOption();

        public Option<DateTimeOffset> LastTrashSync => LastTrashSyncValue.ToOption();

        public Option<DateTimeOffset> LastFormatsSync => LastFormatsSyncValue.ToOption();

        public void UpdateShelvesSyncDate(DateTimeOffset syncTime)
        {
            this.Write(() => LastShelvesSyncValue = syncTime);
        }

        public void UpdateTrashSyncDate(DateTimeOffset syncTime)
        {
            this.Write(() => LastTrashSyncValue = syncTime);
        }

        public void UpdateLastFormatsSyncDate(DateTimeOffset syncTime)
        {
            this.Write(() => LastFormatsSyncValue = syncTime);
        }

        public void ImportLegacySyncDates(SyncDatesDto dto)
        {
            this.Write(
                () =>
                {
                    LastShelvesSyncValue = ToOffset(dto.LastShelvesSync);
                    LastTrashSyncValue = ToOffset(dto.LastTrashSync);
                }
            );
        }

        public void RestoreDefault()
        {
            this.Write(
                () =>
                {
                    LastShelvesSyncValue = null;
                    LastTrashSyncValue = null;
                    LastFormatsSyncValue = null;
                }
            );
        }

        private static DateTimeOffset? ToOffset(DateTime? value)
        {
            return value.HasValue ? new DateTimeOffset(value.Value) : (DateTimeOffset?) null;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(LastShelvesSyncValue):
                    RaisePropertyChanged(nameof(LastShelvesSync));
                    break;
                case nameof(LastTrashSyncValue):
                    RaisePropertyChanged(nameof(LastTrashSync));
                    break;
                case nameof(LastFormatsSyncValue):
                    RaisePropertyChanged(nameof(LastFormatsSync));
                    break;
            }
        }
    }
}
