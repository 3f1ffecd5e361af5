/*
 * Stores the per-account app preferences (shelf view type, country, theme, cellular download
 * permission, shelf filters and sort order, and Kindle options) as a Realm object with a fixed
 * primary key. Enum settings are persisted as ints and the country as an ISO code string in the
 * "...Value" properties, and typed wrapper properties cast those on every read. OnPropertyChanged
 * re-raises each stored change under the wrapper's name as well. Update methods assign inside a
 * Write call and some then publish a domain, analytics or settings event after the write, so
 * listeners read the new value.
 */
using Optional.Unsafe;
using PropertyChanged;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
	[Preserve(AllMembers = true)]
	public class AccountSettings : RealmObject, IAccountSettings, IImportAccountSettings
	{
		public const int AccountSettingsId = 1;

		public const UITheme DefaultTheme = UITheme.System;

		public const ShelfFilterKind DefaultFilters = ShelfFilterKind.ReadyForOffline | ShelfFilterKind.Kindle;

		public const KindleShelfFilterKind DefaultKindleFilters = KindleShelfFilterKind.All;

		public const ShelfSortOrder DefaultSortOrder = ShelfSortOrder.LastUpdate;

		/// <summary>
		/// Its value at construction time is what a new instance's country starts as; changing it
		/// later does not alter existing instances or stored rows, only later constructions and
		/// calls to RestoreDefault or ImportLegacyConfigData.
		/// </summary>
		public static Country DefaultCountry { get; set; }

		private const bool DefaultKindleSyncEnabled = false;

		private const bool DefaultShowSafelyRemoveKindleDeviceMessage = true;

		private int _id = AccountSettingsId;

		private bool _autoSyncEnabled = true;

		private int _shelfViewType = (int) ShelfViewType.Tile;

		/// <summary>
		/// Converted to its ISO code once per construction, because the stored column is the string
		/// CountryValue.
		/// </summary>
		private string _country = DefaultCountry.ToIsoCode();

		private int _theme = (int) DefaultTheme;

		private bool _allowDownloadOnGsm;

		private int _activeShelfFilters = (int) DefaultFilters;

		private int _activeShelfSortOrder = (int) DefaultSortOrder;

		private bool _kindleSyncEnabled = DefaultKindleSyncEnabled;

		private bool _showKindleAutoDetectMessageEnabled = true;

		private bool _kindleAutoDetectEnabled;

		private bool _showSafelyRemoveKindleDeviceMessage = DefaultShowSafelyRemoveKindleDeviceMessage;

		private int _activeKindleShelfFilters = (int) DefaultKindleFilters;

		/// <summary>
		/// As with the other properties, the unmanaged branch raises the change by hand because
		/// DoNotNotify blocks the weaver; the managed branch writes the key with SetValueUnique
		/// rather than SetValue.
		/// </summary>
		[PrimaryKey]
		[DoNotNotify]
		public int Id
		{
			get { return IsManaged ? (int) GetValue(nameof(Id)) : _id; }
			set
			{
				if (!IsManaged)
				{
					_id = value;
					RaisePropertyChanged(nameof(Id));
				}
				else
				{
					SetValueUnique(nameof(Id), value);
				}
			}
		}

		[DoNotNotify]
		public bool AutoSyncEnabled
		{
			get { return IsManaged ? (bool) GetValue(nameof(AutoSyncEnabled)) : _autoSyncEnabled; }
			set
			{
				if (!IsManaged)
				{
					_autoSyncEnabled = value;
					RaisePropertyChanged(nameof(AutoSyncEnabled));
				}
				else
				{
					SetValue(nameof(AutoSyncEnabled), value);
				}
			}
		}

		/// <summary>
		/// Holds the raw ShelfViewType as an int column; ShelfViewType below is the typed view of
		/// it.
		/// </summary>
		[DoNotNotify]
		public int ShelfViewTypeValue
		{
			get { return IsManaged ? (int) GetValue(nameof(ShelfViewTypeValue)) : _shelfViewType; }
			set
			{
				if (!IsManaged)
				{
					_shelfViewType = value;
					RaisePropertyChanged(nameof(ShelfViewTypeValue));
				}
				else
				{
					SetValue(nameof(ShelfViewTypeValue), value);
				}
			}
		}

		/// <summary>
		/// Casts the stored int on every read with no range check, so an int outside the enum still
		/// comes back as a ShelfViewType value; the private setter is reached only from
		/// ToggleShelfViewType inside Write.
		/// </summary>
		public ShelfViewType ShelfViewType
		{
			get { return (ShelfViewType) ShelfViewTypeValue; }
			private set { ShelfViewTypeValue = (int) value; }
		}

		/// <summary>
		/// Required keeps the stored ISO code non-null; an unknown code is still accepted here and
		/// only fails once Country is read.
		/// </summary>
		[Required]
		[DoNotNotify]
		public string CountryValue
		{
			get { return IsManaged ? (string) GetValue(nameof(CountryValue)) : _country; }
			set
			{
				if (!IsManaged)
				{
					_country = value;
					RaisePropertyChanged(nameof(CountryValue));
				}
				else
				{
					SetValue(nameof(CountryValue), value);
				}
			}
		}

		/// <summary>
		/// WARNING: This method failures when value isn't specify!
		/// </summary>
		public Country Country => CountryConvert.FromIsoCode(CountryValue).ValueOrFailure();

		[DoNotNotify]
		public int ThemeValue
		{
			get { return IsManaged ? (int) GetValue(nameof(ThemeValue)) : _theme; }
			set
			{
				if (!IsManaged)
				{
					_theme = value;
					RaisePropertyChanged(nameof(ThemeValue));
				}
				else
				{
					SetValue(nameof(ThemeValue), value);
				}
			}
		}

		public UITheme Theme
		{
			get { return (UITheme) ThemeValue; }
			private set { ThemeValue = (int) value; }
		}

		[DoNotNotify]
		public bool AllowDownloadOnGsm
		{
			get { return IsManaged ? (bool) GetValue(nameof(AllowDownloadOnGsm)) : _allowDownloadOnGsm; }
			set
			{
				if (!IsManaged)
				{
					_allowDownloadOnGsm = value;
					RaisePropertyChanged(nameof(AllowDownloadOnGsm));
				}
				else
				{
					SetValue(nameof(AllowDownloadOnGsm), value);
				}
			}
		}

		/// <summary>
		/// ShelfFilterKind flags stored as an int bitmask; a new instance starts with
		/// ReadyForOffline | Kindle.
		/// </summary>
		[DoNotNotify]
		public int ActiveShelfFiltersValue
		{
			get { return IsManaged ? (int) GetValue(nameof(ActiveShelfFiltersValue)) : _activeShelfFilters; }
			set
			{
				if (!IsManaged)
				{
					_activeShelfFilters = value;
					RaisePropertyChanged(nameof(ActiveShelfFiltersValue));
				}
				else
				{
					SetValue(nameof(ActiveShelfFiltersValue), value);
				}
			}
		}

		public ShelfFilterKind ActiveShelfFilters
		{
			get { return (ShelfFilterKind) ActiveShelfFiltersValue; }
			private set { ActiveShelfFiltersValue = (int) value; }
		}

		public ShelfSortOrder ActiveShelfSortOrder
		{
			get { return (ShelfSortOrder) ActiveShelfSortOrderValue; }
			private set { ActiveShelfSortOrderValue = (int) value; }
		}

		[DoNotNotify]
		public int ActiveShelfSortOrderValue
		{
			get { return IsManaged ? (int) GetValue(nameof(ActiveShelfSortOrderValue)) : _activeShelfSortOrder; }
			set
			{
				if (!IsManaged)
				{
					_activeShelfSortOrder = value;
					RaisePropertyChanged(nameof(ActiveShelfSortOrderValue));
				}
				else
				{
					SetValue(nameof(ActiveShelfSortOrderValue), value);
				}
			}
		}

		[DoNotNotify]
		public bool KindleSyncEnabled
		{
			get { return IsManaged ? (bool) GetValue(nameof(KindleSyncEnabled)) : _kindleSyncEnabled; }
			private set
			{
				if (!IsManaged)
				{
					_kindleSyncEnabled = value;
					RaisePropertyChanged(nameof(KindleSyncEnabled));
				}
				else
				{
					SetValue(nameof(KindleSyncEnabled), value);
				}
			}
		}

		[DoNotNotify]
		public bool ShowKindleAutoDetectMessageEnabled
		{
			get
			{
				return IsManaged ? (bool) GetValue(nameof(ShowKindleAutoDetectMessageEnabled)) : _showKindleAutoDetectMessageEnabled;
			}
			set
			{
				if (!IsManaged)
				{
					_showKindleAutoDetectMessageEnabled = value;
					RaisePropertyChanged(nameof(ShowKindleAutoDetectMessageEnabled));
				}
				else
				{
					SetValue(nameof(ShowKindleAutoDetectMessageEnabled), value);
				}
			}
		}

		[DoNotNotify]
		public bool KindleAutoDetectEnabled
		{
			get { return IsManaged ? (bool) GetValue(nameof(KindleAutoDetectEnabled)) : _kindleAutoDetectEnabled; }
			set
			{
				if (!IsManaged)
				{
					_kindleAutoDetectEnabled = value;
					RaisePropertyChanged(nameof(KindleAutoDetectEnabled));
				}
				else
				{
					SetValue(nameof(KindleAutoDetectEnabled), value);
				}
			}
		}

		[DoNotNotify]
		public bool ShowSafelyRemoveKindleDeviceMessage
		{
			get
			{
				return IsManaged ? (bool) GetValue(nameof(ShowSafelyRemoveKindleDeviceMessage)) : _showSafelyRemoveKindleDeviceMessage;
			}
			set
			{
				if (!IsManaged)
				{
					_showSafelyRemoveKindleDeviceMessage = value;
					RaisePropertyChanged(nameof(ShowSafelyRemoveKindleDeviceMessage));
				}
				else
				{
					SetValue(nameof(ShowSafelyRemoveKindleDeviceMessage), value);
				}
			}
		}

		[DoNotNotify]
		public int ActiveKindleShelfFiltersValue
		{
			get { return IsManaged ? (int) GetValue(nameof(ActiveKindleShelfFiltersValue)) : _activeKindleShelfFilters; }
			set
			{
				if (!IsManaged)
				{
					_activeKindleShelfFilters = value;
					RaisePropertyChanged(nameof(ActiveKindleShelfFiltersValue));
				}
				else
				{
					SetValue(nameof(ActiveKindleShelfFiltersValue), value);
				}
			}
		}

		public KindleShelfFilterKind ActiveKindleShelfFilters
		{
			get { return (KindleShelfFilterKind) ActiveKindleShelfFiltersValue; }
			private set { ActiveKindleShelfFiltersValue = (int) value; }
		}

		/// <summary>
		/// Runs for every property change raised on this object: the base raises the event first,
		/// then, if the changed name is one of the stored "...Value" properties, the matching typed
		/// wrapper name is raised too; names with no wrapper, such as AutoSyncEnabled or the Kindle
		/// flags, fall through the switch.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Due to Fody changes in original type, we need to raise helper properties as well.
			// Otherwise ReactiveEvents.OnPropertyChanged won't fire subsequently
			switch (propertyName)
			{
				case nameof(ShelfViewTypeValue):
					RaisePropertyChanged(nameof(ShelfViewType));
					break;

				case nameof(CountryValue):
					RaisePropertyChanged(nameof(Country));
					break;

				case nameof(ThemeValue):
					RaisePropertyChanged(nameof(Theme));
					break;

				case nameof(ActiveShelfFiltersValue):
					RaisePropertyChanged(nameof(ActiveShelfFilters));
					break;

				case nameof(ActiveShelfSortOrderValue):
					RaisePropertyChanged(nameof(ActiveShelfSortOrder));
					break;

				case nameof(ActiveKindleShelfFiltersValue):
					RaisePropertyChanged(nameof(ActiveKindleShelfFilters));
					break;
			}
		}

		/// <summary>
		/// Any stored value other than Tile becomes Tile, and Tile becomes List. The analytics
		/// event is published after Write and reads ShelfViewType again, so it carries the new
		/// value.
		/// </summary>
		public void ToggleShelfViewType()
		{
			this.Write(() => ShelfViewType = ShelfViewType == ShelfViewType.Tile ? ShelfViewType.List : ShelfViewType.Tile);

			AnalyticsEvents.ShelfViewTypeChanged.Publish(ShelfViewType);
		}

		/// <summary>
		/// The country is stored as its ISO code; CountryChanged carries no payload, so subscribers
		/// get no value with it.
		/// </summary>
		public void ChangeCountry(Country country)
		{
			this.Write(() => CountryValue = country.ToIsoCode());
			DomainEvents.CountryChanged.Publish();
		}

		public void UpdateTheme(UITheme theme)
		{
			this.Write(() => Theme = theme);
			AccountSettingsEvents.ThemeModeChanged.Publish();
		}

		public void UpdateAllowDownloadOnGsm(bool allowDownloadOnGsm)
		{
			this.Write(() => AllowDownloadOnGsm = allowDownloadOnGsm);
			DomainEvents.AllowDownloadOnGsmSettingChanged.Publish(allowDownloadOnGsm);
		}

		/// <summary>
		/// XOR flips exactly the bits set in filter: from ReadyForOffline | Kindle, toggling Kindle
		/// leaves ReadyForOffline, and toggling Kindle again restores both. oldFilters is read
		/// before Write so the analytics event gets the new and old masks; it is published even
		/// when filter is zero and nothing changed.
		/// </summary>
		public void ToggleFilter(ShelfFilterKind filter)
		{
			var oldFilters = ActiveShelfFilters;
			this.Write(() => ActiveShelfFilters ^= filter);

			AnalyticsEvents.ShelfFiltersChanged.Publish(ActiveShelfFilters, oldFilters);
		}

		/// <summary>
		/// The analytics event is published even when sortOrder equals the current order.
		/// </summary>
		public void UpdateShelfSortingOrder(ShelfSortOrder sortOrder)
		{
			var oldSortOrder = ActiveShelfSortOrder;
			this.Write(() => ActiveShelfSortOrder = sortOrder);

			AnalyticsEvents.ShelfSortOrderChanged.Publish(ActiveShelfSortOrder, oldSortOrder);
		}

		public void UpdateKindleSyncEnabled(bool kindleSyncEnabled)
		{
			this.Write(() => KindleSyncEnabled = kindleSyncEnabled);
		}

		public void DisableShowingKindleAutoDetectMessage()
		{
			this.Write(() => ShowKindleAutoDetectMessageEnabled = false);
		}

		public void UpdateKindleAutoDetectEnabled(bool kindleAutoDetectEnabled)
		{
			this.Write(() => KindleAutoDetectEnabled = kindleAutoDetectEnabled);
		}

		public void UpdateShowSafelyRemoveKindleDeviceMessage(bool state)
		{
			this.Write(() => ShowSafelyRemoveKindleDeviceMessage = state);
		}

		/// <summary>
		/// The same XOR toggle as ToggleFilter, applied to the Kindle mask, which starts as
		/// KindleShelfFilterKind.All.
		/// </summary>
		public void ToggleKindleFilter(KindleShelfFilterKind filter)
		{
			var oldFilters = ActiveKindleShelfFilters;
			this.Write(() => ActiveKindleShelfFilters ^= filter);

			AnalyticsEvents.KindleShelfFiltersChanged.Publish(ActiveKindleShelfFilters, oldFilters);
		}

		/// <summary>
		/// The Write always runs, but the analytics event is skipped when the mask already equaled
		/// DefaultFilters, unlike ToggleFilter, which always publishes.
		/// </summary>
		public void RestoreDefaultFilters()
		{
			var oldFilters = ActiveShelfFilters;
			this.Write(() => ActiveShelfFilters = DefaultFilters);

			if (oldFilters != DefaultFilters)
			{
				AnalyticsEvents.ShelfFiltersChanged.Publish(DefaultFilters, oldFilters);
			}
		}

		public void RestoreDefaultKindleFilters()
		{
			var oldFilters = ActiveKindleShelfFilters;
			this.Write(() => ActiveKindleShelfFilters = DefaultKindleFilters);

			if (oldFilters != DefaultKindleFilters)
			{
				AnalyticsEvents.KindleShelfFiltersChanged.Publish(DefaultKindleFilters, oldFilters);
			}
		}

		/// <summary>
		/// Stores the legacy shelf view as its int value directly, with no check that it maps to a
		/// ShelfViewType member.
		/// </summary>
		public void ImportLegacyGuiData(GuiDto gui)
		{
			this.Write(() => ShelfViewTypeValue = (int) gui.ShelfView);
		}

		public void ImportLegacySyncSettings(SyncSettingsDto syncSettings)
		{
			this.Write(() => AutoSyncEnabled = syncSettings.SyncAuto);
		}

		/// <summary>
		/// Passes the legacy code through FromIsoCode and then ToIsoCode, so only a code that
		/// parses is kept, in the form ToIsoCode produces; any code that does not parse falls back
		/// to DefaultCountry's code. The conversion runs before Write, so only the final string is
		/// assigned inside it.
		/// </summary>
		public void ImportLegacyConfigData(ConfigDto config)
		{
			var country = CountryConvert.FromIsoCode(config.Country)
				.Map(x => x.ToIsoCode())
				.ValueOr(() => DefaultCountry.ToIsoCode());

			this.Write(() => CountryValue = country);
		}

		/// <summary>
		/// Resets view type, auto sync, country and the three Kindle message and auto-detect flags
		/// to their initializer defaults; theme, cellular download, both filter masks, sort order,
		/// Kindle sync and Id keep their current values, and no event is published.
		/// </summary>
		public void RestoreDefault()
		{
			this.Write(() =>
			{
				ShelfViewTypeValue = (int) ShelfViewType.Tile;
				AutoSyncEnabled = true;
				CountryValue = DefaultCountry.ToIsoCode();
				ShowKindleAutoDetectMessageEnabled = true;
				KindleAutoDetectEnabled = false;
				ShowSafelyRemoveKindleDeviceMessage = true;
			});
		}
	}
}
