using Optional.Unsafe;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using System.ComponentModel;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored AccountSettings read and changed through its methods; each change runs in a write transaction.
    /// </summary>
    public interface IAccountSettings : IConfigItem, INotifyPropertyChanged
    {
        int Id { get; }

        bool AutoSyncEnabled { get; }

        int ShelfViewTypeValue { get; }

        ShelfViewType ShelfViewType { get; }

        string CountryValue { get; }

        Country Country { get; }

        int ThemeValue { get; }

        UITheme Theme { get; }

        bool AllowDownloadOnGsm { get; }

        int ActiveShelfFiltersValue { get; }

        ShelfFilterKind ActiveShelfFilters { get; }

        ShelfSortOrder ActiveShelfSortOrder { get; }

        int ActiveShelfSortOrderValue { get; }

        bool KindleSyncEnabled { get; }

        bool ShowKindleAutoDetectMessageEnabled { get; }

        bool KindleAutoDetectEnabled { get; }

        bool ShowSafelyRemoveKindleDeviceMessage { get; }

        int ActiveKindleShelfFiltersValue { get; }

        KindleShelfFilterKind ActiveKindleShelfFilters { get; }

        void ToggleShelfViewType();

        void ChangeCountry(Country country);

        void UpdateTheme(UITheme theme);

        void UpdateAllowDownloadOnGsm(bool allowDownloadOnGsm);

        void ToggleFilter(ShelfFilterKind filter);

        void UpdateShelfSortingOrder(ShelfSortOrder sortOrder);

        void UpdateKindleSyncEnabled(bool kindleSyncEnabled);

        void DisableShowingKindleAutoDetectMessage();

        void UpdateKindleAutoDetectEnabled(bool kindleAutoDetectEnabled);

        void UpdateShowSafelyRemoveKindleDeviceMessage(bool state);

        void ToggleKindleFilter(KindleShelfFilterKind filter);

        void RestoreDefaultFilters();

        void RestoreDefaultKindleFilters();
    }
}
