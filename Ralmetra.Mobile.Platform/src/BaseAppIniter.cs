/*
 * Starts the app in two stages, each guarded by its own AutoResetEvent so that concurrent
 * subscribers run one at a time. PreInit and Init both go through InitDb. InitDb gets or generates
 * the database key, opens the main and Kindle Realm stores, migrates the older databases on a
 * first run and writes settings. Init then starts the notification controllers and removes expired
 * publications. Each stage sets a volatile flag on success so later calls return at once, while a
 * failure releases its event and passes the exception on, so a later call can try again.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Migrator;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform.Exceptions;
using Ralmetra.Mobile.Sync;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Platform;

public abstract class BaseAppIniter : IAppIniter
{
    /// <summary>
    /// Starts signalled so the first caller passes. WaitOne lets one caller through and resets the
    /// event, so every path through Init must Set it again or later callers block.
    /// </summary>
    private readonly AutoResetEvent _syncEvent = new(true);
    /// <summary>
    /// Same gate for InitDb, kept separate so PreInit and Init's inner InitDb call share one
    /// database step without touching _syncEvent.
    /// </summary>
    private readonly AutoResetEvent _dbInitEvent = new(true);
    /// <summary>
    /// Shared by every GetDbKey call on this instance and never reset. The first call can read up
    /// to three times (one read plus two retries), and once the count reaches three a later call
    /// reads only once.
    /// </summary>
    private int _dbKeyReadTryNumber = 1;
    private const int DbKeyReadMaxNumberOfTries = 3;
    private const int DbKeyReadyDelayInMs = 1000;
    /// <summary>
    /// Volatile so the checks made inside the Rx pipelines, which may run on other threads, see the
    /// latest writes.
    /// </summary>
    private volatile bool _isInitialized;
    private volatile bool _isDbInitialized;

    protected abstract void SetTheme(ISettingsReader settingsReader);

    public bool IsDbInitialized
    {
        get { return _isDbInitialized; }
    }

    public bool IsAppInitialized
    {
        get { return _isInitialized; }
    }

    /// <summary>
    /// Blocks the subscribing thread on _syncEvent. If already initialized, it releases the event
    /// and returns a single Unit. Otherwise it runs InitDb without error reporting, then
    /// InitInternal. InitInternal swallows its own exceptions, so the sequence can complete while
    /// _isInitialized stays false.
    /// </summary>
    public virtual IObservable<Unit> Init()
    {
        return ObservableFactory.CreateUnit(() => _syncEvent.WaitOne())
            .SelectMany((_) =>
            {
                if (_isInitialized)
                {
                    _syncEvent.Set();
                    return Observable.Return(Unit.Default);
                }
                return InitDb(false)
                    .Select((_) =>
                    {
                        InitInternal();
                        _syncEvent.Set();
                        return Unit.Default;
                    })
                    .Catch((Exception ex) =>
                    {
                        _syncEvent.Set();
                        return Observable.Throw<Unit>(ex);
                    });
            });
    }

    /// <summary>
    /// Runs after the database is ready. An exception in any step skips the rest, is logged as a
    /// warning and leaves _isInitialized false, so the next Init repeats all the steps.
    /// </summary>
    private void InitInternal()
    {
        try
        {
            IoCContainer.Instance.Resolve<IPublicationNotificationController>().Init();
            TimeStatsNotificationService.Init();
            IoCContainer.Instance.Resolve<ISettingsNotificationController>().Init();
            InitKindle();
            TryToRemoveExpiredPublications();
            _isInitialized = true;
        }
        catch (Exception e)
        {
            this.LogWarning(nameof(Init), e);
        }
    }

    private void TryToRemoveExpiredPublications()
    {
        IoCContainer.Instance.Resolve<IPublicationRemoveWorkflow>().CheckAndRemoveExpiredPublications();
    }

    /// <summary>
    /// Has its own try/catch so that a Kindle controller failure is only logged and does not stop
    /// the expired-publication removal or the setting of _isInitialized.
    /// </summary>
    private void InitKindle()
    {
        try
        {
            IoCContainer.Instance.Resolve<IKindlePublicationNotificationController>().Init();
        }
        catch (Exception e)
        {
            this.LogWarning($"{nameof(InitKindle)} exception", e);
        }
    }

    /// <summary>
    /// Same database step as Init but with error reporting on; once it succeeds, Init's InitDb call
    /// returns at once.
    /// </summary>
    public IObservable<Unit> PreInit()
    {
        return InitDb(true);
    }

    /// <summary>
    /// A derived platform can return false to skip SetTheme at the end of InitializeRealmDb.
    /// </summary>
    protected virtual bool CanSetTheme => true;

    protected virtual IObservable<Unit> InitDb(bool shouldReportError)
    {
        this.LogDebug(nameof(InitDb));
        return ObservableFactory.CreateUnit(() => _dbInitEvent.WaitOne())
            .SelectMany((_) =>
            {
                if (_isDbInitialized)
                {
                    _dbInitEvent.Set();
                    return Observable.Return(Unit.Default);
                }

                var dbPathProvider = IoCContainer.Instance.Resolve<IDatabasePathProvider>();
                // A missing database file marks a first run, which selects key generation,
                // migration of the older databases and the first-run settings.
                var isFirstRun = !dbPathProvider.DatabaseExists(false);
                this.LogDebug($"{nameof(InitDb)} isFirstRun: {isFirstRun}.");
                
                return GetDbKey(isFirstRun)
                        .Select((key) =>
                        {
                            InitializeRealmDb(isFirstRun, key);
                            _isDbInitialized = true;
                            _dbInitEvent.Set();
                            return Unit.Default;
                        })
                        .Catch((Exception e) =>
                        {
                            _dbInitEvent.Set();
                            // Init passes false, so its database errors are only handed on to the
                            // subscriber; PreInit also reports them.
                            if (shouldReportError)
                            {
                                this.LogReport(new Exception($"BaseAppIniter {e.Message}", e), "Error during initialization");
                            }
                            return Observable.Throw<Unit>(e);
                        });
            });
    }

    /// <summary>
    /// A first run generates a new key. Otherwise the stored key is read, with a one-second pause
    /// before each retry while the shared counter is below three. If there is still no key,
    /// DbKeyInitReadException is thrown and reaches InitDb's Catch.
    /// </summary>
    private IObservable<byte[]> GetDbKey(bool isFirstRun)
    {
        return ObservableFactory.CreateSingle<byte[]>(async () =>
        {
            var keyProvider = IoCContainer.Instance.Resolve<IKeyProvider>();
            Option<byte[]> key;
            if (isFirstRun)
            {
                key = keyProvider.GenerateNewKey().Some();
            }
            else
            {
                key = keyProvider.ProvideKey(false);
                // Example with the counter at 1: reads happen at about 0 s, 1 s and 2 s, the
                // counter goes 1, 2, 3 and the loop stops.
                while (!key.HasValue && _dbKeyReadTryNumber < DbKeyReadMaxNumberOfTries)
                {
                    this.LogDebug($"{nameof(GetDbKey)} - could not get DbKey. Retrying... Retry number {_dbKeyReadTryNumber}");
                    _dbKeyReadTryNumber++;
                    await Task.Delay(DbKeyReadyDelayInMs);
                    key = keyProvider.ProvideKey(false);
                }
            }

            key.MatchNone(() =>
            {
                throw new DbKeyInitReadException();
            });
            return key.ValueOrFailure();
        });
    }

    /// <summary>
    /// Both Realm configs get the key before the config initers and holders run. WaitForInit is
    /// called on both holders before migration and any settings are read or written.
    /// </summary>
    private void InitializeRealmDb(bool isFirstRun, byte[] keyValue)
    {
        this.LogDebug("RealmConfig.InitRealm");
        RealmConfig.InitRealm(keyValue);
        this.LogDebug("KindleRealmConfig.InitRealm");
        KindleRealmConfig.InitRealm(keyValue);
        this.LogDebug("ConfigIniter");
        var platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
        ConfigIniter.InitConfig(IoCContainer.Instance.Resolve<IRealmFactory>(), platformInfo);
        InitializeKindleDb();
        this.LogDebug("RealmHolder.Init");
        RealmHolder.Init();
        this.LogDebug("RealmHolder.WaitForInit");
        RealmHolder.WaitForInit();
        this.LogDebug("RealmHolder.WaitForInit after init");
        if (isFirstRun)
        {
            // Before the settings below are read: the older version's login and country count.
            MigrateLegacyDb();
        }
        IoCContainer.Instance.Resolve<IResolverSynchronizer>().Init();

        var countryService = IoCContainer.Instance.Resolve<ICountryService>();
        var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
        var country = settingsReader.GetSettings(appInfo => appInfo.Country);
        countryService.ChangeUiToCountry(country);
        var settingsWriter = IoCContainer.Instance.Resolve<ISettingsWriter>();
        if (isFirstRun)
        {
            // When no server address resolves for the country, the fallback config for that
            // country is saved instead.
            var serverConfig = countryService.ResolveServerAddress(country)
                .ValueOr(() => ServerConfig.GetFallbackConfig(country));
            settingsWriter.WriteSettings(config => config.SaveServerConfig(serverConfig));
            // Two-column landscape starts on only for tablets that are not supported e-ink
            // devices.
            settingsWriter.WriteSettings(reader => reader.UpdateShowTwoColumnsInLandscape(platformInfo.IsTablet && !platformInfo.IsSupportedEink));
        }
        
        // Runs on every successful database init, first run or not.
        settingsWriter.WriteSettings(config => config.UpdateLastRun());
        if (CanSetTheme)
        {
            SetTheme(settingsReader);
        }
    }

    /// <summary>
    /// A first start where the older version ran takes over its databases (user, books, positions,
    /// bookmarks, settings) once and removes them. One that cannot be read is logged, and the app
    /// goes on as a fresh install.
    /// </summary>
    private void MigrateLegacyDb()
    {
        try
        {
            // Wait blocks until the migration observable ends and rethrows its error, which the
            // catch below reports.
            var result = IoCContainer.Instance.Resolve<IDatabaseMigrator>().MigrateDatabaseToRealm(true, true).Wait();
            this.LogDebug($"{nameof(MigrateLegacyDb)} {result}");
        }
        catch (Exception e)
        {
            this.LogReport(e, $"{nameof(MigrateLegacyDb)} the older version's databases could not be read");
        }
    }

    /// <summary>
    /// Follows the same order as the main store: config, holder Init, WaitForInit, then the Kindle
    /// last-run time.
    /// </summary>
    private void InitializeKindleDb()
    {
        this.LogDebug("KindleConfigIniter.InitConfig");
        var kindleRealmFactory = IoCContainer.Instance.Resolve<IKindleRealmFactory>();
        var kindlePlatformInfo = IoCContainer.Instance.Resolve<IKindlePlatformInfo>();
        KindleConfigIniter.InitConfig(kindleRealmFactory, kindlePlatformInfo);

        var kindleRealmHolder = IoCContainer.Instance.Resolve<IKindleRealmHolder>();
        this.LogDebug("KindleRealmHolder.Init");
        kindleRealmHolder.Init();
        this.LogDebug("KindleRealmHolder.WaitForInit");
        kindleRealmHolder.WaitForInit();

        var kindleSettingsWriter = IoCContainer.Instance.Resolve<IKindleSettingsWriter>();
        kindleSettingsWriter.WriteSettings(config => config.UpdateLastRun());
    }
}
