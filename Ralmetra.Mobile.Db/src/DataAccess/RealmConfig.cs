/*
 * Sets up the app's encrypted Realm database and carries stored data forward between schema
 * versions. InitRealm runs once under a lock: it builds the configuration (path, key, schema type
 * list, compaction rule, migration callback), makes it the Realm default, keeps it for the
 * RealmConfiguration property and opens the database once. When a stored file has an older schema
 * version, ApplyMigration runs every registered step newer than that version in ascending order.
 * Each step edits the new realm, and some also update resolver properties resolved from the IoC
 * container. InitRealm must run before RealmConfiguration is read.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Font.Models;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Search.Models;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
  /// <summary>
  /// Singleton holder of the Realm configuration. Its state is static, so every access through
  /// Instance sees the same configuration.
  /// </summary>
  public class RealmConfig : IRealmConfig
  {
    /// <summary>
    /// Each constant marks the schema version that brought one data change. A constant without an
    /// entry in Migrations has no step of its own, and Realm's own schema handling covers that
    /// version.
    /// </summary>
    private const int InitialSchemaVersion = 1;
    private const int PersonalizedContentSchemaVersion = 2;
    private const int TotalSecondsSchemaVersion = 3;
    private const int PageAnimationSettingSchemaVersion = 4;
    private const int PersonalizedPublicationFormatSchemaVersion = 5;
    private const int ReferralUrlSchemaVersion = 6;
    private const int PushSchemaVersion = 7;
    private const int ResolvingServerSchema = 8;
    private const int ReaderColumnsInLandscapeSchema = 9;
    private const int BrandSchema = 10;
    private const int SleepModeSchemaVersion = 11;
    private const int RateAppSchemaVersion = 12;
    private const int VolumeControlIosSchemaVersion = 13;
    private const int BaseAddressSchemaVersion = 14;
    private const int ReadingProgressAdjustVersion = 15;
    private const int AudioPositionDisplayModeSchemaVersion = 16;
    private const int AutoRateAppIosVersion = 17;
    private const int RefreshCatalogueAddress = 19;
    private const int PlayerCarModeSchemaVersion = 20;
    private const int HyphenationSchemaVersion = 21;
    private const int UiThemeVersion = 22;
    private const int AutoCarModeSchemaVersion = 23;
    private const int AllowDownloadOnGsmSchemaVersion = 24;
    private const int GalvorioPushSchemaVersion = 25;
    private const int InformAboutTtsSchemaVersion = 26;
    private const int DroidInAppPurchases = 27;
    private const int QuoteColorSchemaVersion = 28;
    private const int GooglePlayCatalogueAddressUpdate = 29;
    private const int ShelfFiltersSchemaVersion = 30;
    private const int IsLibraryUnlimitedSchemaVersion = 31;
    private const int PushRegistrationSchemaVersion = 32;
    private const int RemovePublicationSchemaVersion = 33;
    private const int UpdateAndroid12CarPreferenceSchemaVersion = 34;
    private const int SynchrobooksFormats = 35;
    private const int HidePublicationOnShelfSchema = 36;
    private const int KindleDeviceSchemaVersion = 37;

    /// <summary>
    /// This is the version written into the configuration and must stay equal to the highest
    /// constant. A new schema change needs a new constant, this line pointing at it and, if data
    /// must be rewritten, an entry in Migrations.
    /// </summary>
    private const int DbVersion = KindleDeviceSchemaVersion;

    public static IRealmConfig Instance => Config.Value;

    /// <summary>
    /// Guards the check and set of _realmConfig in InitRealm, so two threads cannot both build and
    /// install a configuration.
    /// </summary>
    private static readonly object Sync = new object();

    /// <summary>
    /// Maps the schema version that introduced a change to the step that applies it. The int
    /// argument is the version the file was stored at. Only UpdatePreferredPlayerView reads it. The
    /// others ignore it through lambdas. A Dictionary keeps no key order, so ApplyMigration sorts
    /// the keys itself.
    /// </summary>
    private static readonly IDictionary<int, Action<Migration, int>> Migrations =
      new Dictionary<int, Action<Migration, int>>
      {
          { PersonalizedContentSchemaVersion, (m, v) => UpdateToPersonalizedContent(m) },
          { TotalSecondsSchemaVersion, (m, v) => UpdateTotalSecondsContent(m) },
          { PageAnimationSettingSchemaVersion, (m, v) => UpdatePageAnimationSetting(m) },
          { PersonalizedPublicationFormatSchemaVersion, (m, v) => UpdatePersonalizedPublicationFormat(m) },
          { ReferralUrlSchemaVersion, (m,v) => UpdateReferralUrl(m) },
          { ResolvingServerSchema, (m,v) => UpdateToResolvingCountrySchema(m) },
          { ReaderColumnsInLandscapeSchema, (m, v) => UpdateToReaderColumnsInLandscapeSchema(m) },
          { SleepModeSchemaVersion, (m, v) => UpdateSleepModeSchema(m) },
          { RateAppSchemaVersion, (m, v) => UpdateRateAppSchema(m) },
          { VolumeControlIosSchemaVersion, (m, v) => UpdateVolumeControlIosSchema(m) },
          { BaseAddressSchemaVersion, (m, v) => UpdateBaseAddressSchema(m) },
          { ReadingProgressAdjustVersion, (m, v) => AdjustReadingProgress(m) },
          { AudioPositionDisplayModeSchemaVersion, (m, v) => UpdateAudioPositionDisplayModeSchema(m) },
          { AutoRateAppIosVersion, (m, v) => UpdateRateAppIosSchema(m) },
          { RefreshCatalogueAddress, (m, v) => RefreshCatalogueAddressSchema() },
          { HyphenationSchemaVersion, (m, v) => UpdateToHyphenationSchema(m) },
          { UiThemeVersion, (m, v) => SetTheme(m) },
          { AutoCarModeSchemaVersion, UpdatePreferredPlayerView },
          { AllowDownloadOnGsmSchemaVersion, (m, v) => UpdateAllowDownloadOnGsm(m) },
          { GalvorioPushSchemaVersion, (m, v) => UpdateToGalvorioPushSchema(m) },
          { InformAboutTtsSchemaVersion, (m, v) => UpdateToInformAboutTtsSchema(m) },
          { DroidInAppPurchases, (m, v) => UpdateToDroidInAppPurchasesScheme() },
          { QuoteColorSchemaVersion, (m, v) => UpdateToQuoteColorSchema(m) },
          { GooglePlayCatalogueAddressUpdate, (m, v) => UpdateToGooglePlayCatalogueAddressSchema(m) },
          { ShelfFiltersSchemaVersion, (m, v) => UpdateToShelfFiltersSchema(m) },
          { PushRegistrationSchemaVersion, (m, v) => UpdateToPushRegistrationSchema(m) },
          { UpdateAndroid12CarPreferenceSchemaVersion, (m, v) => UpdateAndroid12CarPreferenceSchema(m) },
          { SynchrobooksFormats, (m, v) => UpdateToSynchrobooksFormatsSchema(m) },
          { KindleDeviceSchemaVersion, (m, v) => UpdateToKindleDeviceSchema(m) }
      };

    /// <summary>
    /// Lazy creation goes through the private constructor, so only one RealmConfig object exists.
    /// The stored configuration lives in the static _realmConfig, not in that object.
    /// </summary>
    private static readonly Lazy<IRealmConfig> Config = new Lazy<IRealmConfig>(() => new RealmConfig());
    /// <summary>
    /// Stays None until InitRealm succeeds. After that it is never reset, so later InitRealm calls
    /// do nothing.
    /// </summary>
    private static Option<RealmConfigurationBase> _realmConfig = Option.None<RealmConfigurationBase>();

    /// <summary>
    /// ValueOrFailure throws while the option is None, so reading this before InitRealm fails
    /// instead of returning a null configuration.
    /// </summary>
    public RealmConfigurationBase RealmConfiguration => _realmConfig.ValueOrFailure();

    private RealmConfig()
    {
    }

    /// <summary>
    /// Only the first call that finds no stored configuration uses key. Keys passed on later calls
    /// are ignored, even different ones.
    /// </summary>
    public static void InitRealm(byte[] key)
    {
      "RealmConfig".LogDebug($"{nameof(InitRealm)}");

      lock (Sync)
      {
        if (!_realmConfig.HasValue)
        {
          // If the configuration cannot be built, the default and _realmConfig stay unset, and a
          // later call tries again.
          var realmConfiguration = GetRealmConfiguration(key);

          // Making it the process-wide default lets code that opens Realm without an explicit
          // configuration reach the same encrypted file and schema.
          Realms.RealmConfiguration.DefaultConfiguration = realmConfiguration;
          _realmConfig = Option.Some(realmConfiguration);

          // Gets a realm through RealmFactory and runs an empty action on it. The call exists only
          // for the side effects of obtaining the realm with this configuration inside InitRealm.
          RealmFactory.GetInstance(Config.Value).Using(realm => { });
        }
      }
    }


    /// <summary>
    /// Reads the file path from the IoC container, so IDatabasePathProvider must be registered
    /// first. The key becomes the Realm encryption key.
    /// </summary>
    private static RealmConfigurationBase GetRealmConfiguration(byte[] key)
    {
      var dbPath = IoCContainer.Instance.Resolve<IDatabasePathProvider>().ProvideDbPath();
      return new RealmConfiguration(dbPath)
      {
        SchemaVersion = DbVersion,
        EncryptionKey = key,
        MigrationCallback = ApplyMigration,
        ShouldCompactOnLaunch = ShouldCompactOnLaunch,
        Schema = new[]
        {
                  typeof(UnlimitedInfo),
                  typeof(TextFragment),
                  typeof(Shelf),
                  typeof(AccountInfo),
                  typeof(AccountSettings),
                  typeof(AppConfig),
                  typeof(AudioSettings),
                  typeof(CommonSettings),
                  typeof(ReaderSettings),
                  typeof(SyncDates),
                  typeof(RecentSearchPhrase),
                  typeof(Sample),
                  typeof(Publications.Stats.TimeStats),
                  typeof(Publication),
                  typeof(PublicationContent),
                  typeof(PublicationKey),
                  typeof(PublicationRemovalData),
                  typeof(SynchrobookFormats),
                  typeof(PresentationFormat),
                  typeof(PersonalizedPublication),
                  typeof(PersonalizedPublicationList),
                  typeof(ExternalAccount),
                  typeof(FontFile),
                  typeof(FontItem),
                  typeof(AudioChapter),
                  typeof(AudioVoice),
                }
      };
    }

    /// <summary>
    /// Compaction threshold is 10,485,760 bytes.
    /// </summary>
    private const int TenMb = 10 * 1024 * 1024;
    private const double UsedBytesPercentage = 0.5;

    /// <summary>
    /// Realm calls this when the file opens. It compacts only when the file is bigger than 10 MB
    /// and less than half of it holds data. Example: totalBytes 20 MB and bytesUsed 8 MB give 0.4,
    /// so it returns true. 20 MB with 12 MB used gives 0.6, so it returns false. A file of 0 bytes
    /// fails the size test, so the NaN ratio does not matter.
    /// </summary>
    private static bool ShouldCompactOnLaunch(ulong totalBytes, ulong bytesUsed)
    {
      int sizeLimit = TenMb;
      double percentUsed = bytesUsed / (double)totalBytes;
      return totalBytes > (ulong)sizeLimit && percentUsed < UsedBytesPercentage;
    }

    /// <summary>
    /// Runs each step whose version is above the stored one, lowest first. Later steps can then
    /// rely on earlier ones. Example: a file at version 30 runs the steps for 32, 34, 35 and 37.
    /// Versions 31, 33 and 36 have no entries.
    /// </summary>
    private static void ApplyMigration(Migration migration, ulong oldSchemaVersion)
    {
      foreach (var action in Migrations
        .Where(x => x.Key > (int)oldSchemaVersion)
        .OrderBy(x => x.Key)
        .Select(x => x.Value))
      {
        action(migration, (int)oldSchemaVersion);
      }
    }

    /// <summary>
    /// Clearing the refresh time on every AppConfig makes the personalized lists look never
    /// refreshed.
    /// </summary>
    private static void UpdateToPersonalizedContent(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.LastPersonalizedListRefreshValue = null;
      }
    }

    /// <summary>
    /// Turns page animation on for every stored reader settings record, whatever was there before.
    /// </summary>
    private static void UpdatePageAnimationSetting(Migration migration)
    {
      var readerSettings = migration.NewRealm.All<ReaderSettings>();
      foreach (var readerSetting in readerSettings)
      {
        readerSetting.UsePageAnimation = true;
      }
    }

    /// <summary>
    /// Rebuilds chapter offsets for audiobooks as running sums of chapter lengths in FileIndex
    /// order. Example: chapters of 120, 300 and 60 seconds get offsets 0, 120 and 420, and the
    /// publication total becomes 480. A book with no chapters gets a total of 0.
    /// </summary>
    private static void UpdateTotalSecondsContent(Migration migration)
    {
      var publications = migration.NewRealm.All<Publication>().Where(p => p.ContentTypeValue == (int)ContentType.Audiobook);
      foreach (var publication in publications)
      {
        var offset = 0;
        foreach (var chapter in publication.AudioItemList.OrderBy(x => x.FileIndex))
        {
          chapter.Offset = offset;
          offset += chapter.TotalSeconds;
        }

        publication.TotalSeconds = offset;
      }
    }

    /// <summary>
    /// Drops all stored personalized publications and lists, then clears the refresh time so they
    /// are treated as never fetched.
    /// </summary>
    private static void UpdatePersonalizedPublicationFormat(Migration migration)
    {
      migration.NewRealm.RemoveAll<PersonalizedPublication>();
      migration.NewRealm.RemoveAll<PersonalizedPublicationList>();

      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.LastPersonalizedListRefreshValue = null;
      }
    }

    private static void UpdateReferralUrl(Migration migration)
    {
      // FindOrNone looks up the single record by its id. MatchSome then writes only if that record
      // exists, so a missing record leaves nothing to change.
      var unlimitedInfo = migration.NewRealm.FindOrNone<UnlimitedInfo>(UnlimitedInfo.UnlimitedInfoId);
      unlimitedInfo.MatchSome(info => info.ReferralUrlValue = string.Empty);

      var fontItems = migration.NewRealm
        .All<FontItem>()
        .Where(fi => fi.FilePath == "file:///android_asset/Fonts/DroidSerif.ttf");

      // Copying to a list first means items are removed from a fixed snapshot rather than from the
      // live query being enumerated.
      fontItems
        .ToList()
        .ForEach(migration.NewRealm.Remove);
    }

    /// <summary>
    /// Sets the account country and the catalogue address for Poland when these records exist. The
    /// address comes from AppConstants.FallbackCatalogueUrl.
    /// </summary>
    private static void UpdateToResolvingCountrySchema(Migration migration)
    {
      var accountSettings = migration.NewRealm.FindOrNone<AccountSettings>(AccountSettings.AccountSettingsId);
      accountSettings.MatchSome(settings => settings.CountryValue = Country.Poland.ToIsoCode());

      var appConfig = migration.NewRealm.FindOrNone<AppConfig>(AppConfig.AppConfigId);
      appConfig.MatchSome(settings => settings.CatalogueAddress = AppConstants.FallbackCatalogueUrl(Country.Poland));
    }

    /// <summary>
    /// Two-column landscape reading is turned on only on devices the platform reports as tablets.
    /// </summary>
    private static void UpdateToReaderColumnsInLandscapeSchema(Migration migration)
    {
      var platform = IoCContainer.Instance.Resolve<IPlatformInfo>();
      var readerSettings = migration.NewRealm.FindOrNone<ReaderSettings>(ReaderSettings.ReaderSettingsId);
      readerSettings.MatchSome(settings => settings.ShowTwoColumnsInLandscape = platform.IsTablet);
    }

    private static void UpdateSleepModeSchema(Migration migration)
    {
      // Sets the sleep timer to AudioSettings.DefaultTimeToSleep if the audio settings record
      // exists.
      var audioSettings = migration.NewRealm.FindOrNone<AudioSettings>(AudioSettings.AudioSettingsId);
      audioSettings.MatchSome(settings => settings.TimeToSleepValue = AudioSettings.DefaultTimeToSleep);
    }

    /// <summary>
    /// Stamps every AppConfig with the current time in TimeOfLastErrorValue.
    /// </summary>
    private static void UpdateRateAppSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.TimeOfLastErrorValue = DateTimeOffset.Now;
      }
    }

    /// <summary>
    /// Turns off page turning by volume buttons, but only on iOS. On other systems reader settings
    /// are left unchanged.
    /// </summary>
    private static void UpdateVolumeControlIosSchema(Migration migration)
    {
      var os = IoCContainer.Instance.Resolve<IPlatformInfo>().Os;
      if (os == OsType.iOS)
      {
        var readerSettings = migration.NewRealm.FindOrNone<ReaderSettings>(ReaderSettings.ReaderSettingsId);
        readerSettings.MatchSome(settings => settings.ChangePagesByVolumeControls = false);
      }
    }

    /// <summary>
    /// Copies each config's catalogue address into BaseAddress, then has the resolver properties
    /// set their post-migration expiration date.
    /// </summary>
    private static void UpdateBaseAddressSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.BaseAddress = appConfig.CatalogueAddress;
      }

      IoCContainer.Instance.Resolve<IResolverProperties>().SetPostMigrationExpirationDate();
    }

    /// <summary>
    /// Clamps stored reading progress into 0..100. Example: 130 becomes 100, -5 becomes 0, and 40
    /// is untouched. The resolver's post-migration expiration date is then set again.
    /// </summary>
    private static void AdjustReadingProgress(Migration migration)
    {
      var publicationToAdjustForward = migration.NewRealm.All<Publication>().Where(p => p.Progress > 100);
      foreach (var publication in publicationToAdjustForward)
      {
        publication.Progress = 100;
      }

      var publicationToAdjustBackground = migration.NewRealm.All<Publication>().Where(p => p.Progress < 0);
      foreach (var publication in publicationToAdjustBackground)
      {
        publication.Progress = 0;
      }

      IoCContainer.Instance.Resolve<IResolverProperties>().SetPostMigrationExpirationDate();
    }

    /// <summary>
    /// Every audio settings record is set to show position by chapter.
    /// </summary>
    private static void UpdateAudioPositionDisplayModeSchema(Migration migration)
    {
      var audioSettings = migration.NewRealm.All<AudioSettings>();
      foreach (var audioSetting in audioSettings)
      {
        audioSetting.PositionDisplayModeValue = (int)AudioPositionDisplayMode.Chapter;
      }
    }

    /// <summary>
    /// On iOS only, stamps the current time into every AppConfig's TimeOfLastErrorValue. Other
    /// systems return without writing.
    /// </summary>
    private static void UpdateRateAppIosSchema(Migration migration)
    {
      var os = IoCContainer.Instance.Resolve<IPlatformInfo>().Os;
      if (os != OsType.iOS)
      {
        return;
      }

      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.TimeOfLastErrorValue = DateTimeOffset.Now;
      }
    }

    /// <summary>
    /// Touches no Realm data. It only asks the resolver properties to force a refresh.
    /// </summary>
    private static void RefreshCatalogueAddressSchema()
    {
      IoCContainer.Instance.Resolve<IResolverProperties>().UpdateForceRefresh();
    }

    /// <summary>
    /// Sets every account's theme to follow the system. Reader settings in Classic mode switch to
    /// following the app theme and get Dark when the platform requests Dark, otherwise Classic.
    /// Example: with no requested theme, Classic records stay Classic but get UseAppTheme true. A
    /// Dark record keeps Dark and gets false.
    /// </summary>
    private static void SetTheme(Migration migration)
    {
      foreach (var accountSettings in migration.NewRealm.All<AccountSettings>())
      {
        accountSettings.ThemeValue = (int)UITheme.SystemDefault;
      }

      var theme = IoCContainer.Instance.Resolve<IPlatformInfo>().GetRequestedTheme();
      var viewerMode = theme.Map(requestedTheme => requestedTheme == UITheme.Dark ? ViewerMode.Dark : ViewerMode.Classic).ValueOr(() => ViewerMode.Classic);
      foreach (var readerSetting in migration.NewRealm.All<ReaderSettings>())
      {
        var useAppTheme = readerSetting.Mode == ViewerMode.Classic;
        readerSetting.UseAppTheme = useAppTheme;
        if (useAppTheme)
        {
          readerSetting.ModeValue = (int)viewerMode;
        }
      }
    }

    /// <summary>
    /// Writes the platform's hyphenation preference into every reader settings record.
    /// </summary>
    private static void UpdateToHyphenationSchema(Migration migration)
    {
      var shouldUseHyphenation = IoCContainer.Instance.Resolve<IPlatformInfo>().ShouldUseHyphenation();
      foreach (var readerSetting in migration.NewRealm.All<ReaderSettings>())
      {
        readerSetting.UseHyphenation = shouldUseHyphenation;
      }
    }

    /// <summary>
    /// The loop variable is named appConfig but holds AudioSettings. Every record gets automatic
    /// car view. Files stored at PlayerCarModeSchemaVersion or later read IsInCarMode from the
    /// first old AudioSettings object through the dynamic API and map true to Car, false to Full.
    /// Older files, or an old realm with no such object, get Full.
    /// </summary>
    private static void UpdatePreferredPlayerView(Migration migration, int oldVersion)
    {
      foreach (var appConfig in migration.NewRealm.All<AudioSettings>())
      {
        appConfig.AutomaticCarView = true;
        if (oldVersion >= PlayerCarModeSchemaVersion)
        {
          migration.OldRealm.DynamicApi
            .All("AudioSettings")
            .FirstOrNone()
            .Match(
              settings =>
              {
                bool mode = settings.IsInCarMode;
                appConfig.PreferredViewValue = mode ? (int)PreferredPlayerView.Car : (int)PreferredPlayerView.Full;
              },
              () =>
              {
                appConfig.PreferredViewValue = (int)PreferredPlayerView.Full;
              });
        }
        else
        {
          appConfig.PreferredViewValue = (int)PreferredPlayerView.Full;
        }
      }
    }

    /// <summary>
    /// Downloads over the mobile network are turned off for every account settings record.
    /// </summary>
    private static void UpdateAllowDownloadOnGsm(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AccountSettings>())
      {
        appConfig.AllowDownloadOnGsm = false;
      }
    }

    /// <summary>
    /// Only configs that already have a registration id but a still-default registration type are
    /// marked as Fcm. Configs with no id, or with a type already set, are left alone.
    /// </summary>
    private static void UpdateToGalvorioPushSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        if (appConfig.PushRegistrationId != null && appConfig.PushRegistrationType == default(PushTokenType))
        {
          appConfig.PushRegistrationTypeValue = (int)PushTokenType.Fcm;
        }
      }
    }

    /// <summary>
    /// Turns on InformAboutTts for every audio settings record.
    /// </summary>
    private static void UpdateToInformAboutTtsSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AudioSettings>())
      {
        appConfig.InformAboutTts = true;
      }
    }

    /// <summary>
    /// Like RefreshCatalogueAddressSchema, this only forces a resolver refresh and writes no data.
    /// </summary>
    private static void UpdateToDroidInAppPurchasesScheme()
    {
      IoCContainer.Instance.Resolve<IResolverProperties>().UpdateForceRefresh();
    }

    /// <summary>
    /// Sets the same quote colour string on every reader settings record.
    /// </summary>
    private static void UpdateToQuoteColorSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<ReaderSettings>())
      {
        appConfig.NewQuoteColor = "#02A276";
      }
    }

    /// <summary>
    /// Runs only for Google Play builds. It points the catalogue address at the fallback URL for
    /// the stored account country, if both records exist. Then it clears pending resolver state and
    /// sets the resolver expiration to one day from now, even when no settings record was found.
    /// </summary>
    private static void UpdateToGooglePlayCatalogueAddressSchema(Migration migration)
    {
      var platform = IoCContainer.Instance.Resolve<IPlatformInfo>();
      if (platform.IsGooglePlayDistribution)
      {
        var accountSettings = migration.NewRealm.FindOrNone<AccountSettings>(AccountSettings.AccountSettingsId);
        accountSettings
          .Map(settings => settings.Country)
          .MatchSome(country =>
            {
              var defaultAddress = AppConstants.FallbackCatalogueUrl(country);

              var appConfig = migration.NewRealm.FindOrNone<AppConfig>(AppConfig.AppConfigId);
              appConfig.MatchSome(settings => settings.CatalogueAddress = defaultAddress);
            });

        var resolverProperties = IoCContainer.Instance.Resolve<IResolverProperties>();
        resolverProperties.ClearPending();
        resolverProperties.UpdateExpirationDate(DateTimeOffset.Now.Add(TimeSpan.FromDays(1)));
      }
    }

    /// <summary>
    /// Resets shelf filtering to AllFiction and sorting to last-read date, descending, for every
    /// account.
    /// </summary>
    private static void UpdateToShelfFiltersSchema(Migration migration)
    {
      foreach (var accountSettings in migration.NewRealm.All<AccountSettings>())
      {
        accountSettings.ActiveShelfFiltersValue = (int)ShelfFilterKind.AllFiction;
        accountSettings.ActiveShelfSortOrderValue = (int)ShelfSortOrder.ByLastReadDateDsc;
      }
    }

    /// <summary>
    /// Derives the registration flag from the stored id: any non-null id, even an empty string,
    /// counts as registered.
    /// </summary>
    private static void UpdateToPushRegistrationSchema(Migration migration)
    {
      foreach (var appConfig in migration.NewRealm.All<AppConfig>())
      {
        appConfig.IsRegisteredForPush = appConfig.PushRegistrationId != null;
      }
    }

    /// <summary>
    /// Runs only on platforms that report needing the Bluetooth permission. There it turns off
    /// automatic car view that the version 23 step turned on.
    /// </summary>
    private static void UpdateAndroid12CarPreferenceSchema(Migration migration)
    {
      var platform = IoCContainer.Instance.Resolve<IPlatformInfo>();
      if (!platform.RequiresBluetoothPermission)
      {
        return;
      }

      foreach (var audioSettings in migration.NewRealm.All<AudioSettings>())
      {
        audioSettings.AutomaticCarView = false;
      }
    }

    /// <summary>
    /// Gives every publication a new empty SynchrobookFormats object, replacing any stored value.
    /// </summary>
    private static void UpdateToSynchrobooksFormatsSchema(Migration migration)
    {
      foreach (var publication in migration.NewRealm.All<Publication>())
      {
        publication.AvailableFormats = new SynchrobookFormats();
      }
    }

    /// <summary>
    /// Sets Kindle defaults on every account: auto-detect off, and both messages on. The filter
    /// value is stored as the raw number 15.
    /// </summary>
    private static void UpdateToKindleDeviceSchema(Migration migration)
    {
      foreach (var accountSettings in migration.NewRealm.All<AccountSettings>())
      {
        accountSettings.KindleAutoDetectEnabled = false;
        accountSettings.ShowKindleAutoDetectMessageEnabled = true;
        accountSettings.ShowSafelyRemoveKindleDeviceMessage = true;
        accountSettings.ActiveKindleShelfFiltersValue = 15;
      }
    }
  }
}
