/*
 * Runs the Android app's startup as a lazy singleton over the shared AppIniter. Init serialises
 * callers with an auto-reset event. If the app is already initialized, it only reapplies the
 * theme. Otherwise it creates notification channels, runs the base startup, and follows it with
 * PostCoreInit and ANR reporting. PostCoreInit resolves services from the IoC container and starts
 * push, sync and Kindle services before publishing AppInitialized, and InitDb sets up platform
 * info before the base database setup.
 */
using Android.Runtime;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Droid.Notifications;
using Ralmetra.Handlers;
using Ralmetra.Handlers.Migration;
using Ralmetra.Log;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Connection;
using Ralmetra.Mobile.Kindle.Sync;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.UI;
using Ralmetra.Properties;
using Ralmetra.Push;
using Ralmetra.Sync;
using Optional;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using static Ralmetra.Events.AppEvents;
using static Ralmetra.Mobile.Common.Consts;


namespace Ralmetra.Droid {
    public class DroidAppIniter : AppIniter {
        public static IAppIniter Instance => LazyInstance.Value;
        private readonly global::Android.Content.Context _context;

        private static readonly Lazy<IAppIniter> LazyInstance = new Lazy<IAppIniter>(
            () => new DroidAppIniter());

        private DroidAppIniter() {
            _context = global::Android.App.Application.Context;
        }

        /// <summary>
        /// Starts signalled, so the first Init passes straight through. Each later Init blocks on
        /// WaitOne until the previous one has emitted its value or failed.
        /// </summary>
        private readonly AutoResetEvent _platformSyncEvent = new AutoResetEvent(true);

        public override IObservable<Unit> Init() {
            return ObservableFactory.CreateUnit(() => {
                _platformSyncEvent.WaitOne();
            }).SelectMany(_ => {
                // When a previous Init has already finished, only the theme is applied and the
                // rest of the startup is skipped.
                if (IsAppInitialized) {
                    var settings = IoCContainer.Instance.Resolve<ISettingsReader>();
                    SetTheme(settings);
                    return Observable.Return(Unit.Default);
                }
                NotificationHelper.CreateNotificationChannels();

                return base.Init().Select(_ => {
                    PostCoreInit();
                    SendAnrLogs();
                    return Unit.Default;
                });
            }).Do(_ => {
                _platformSyncEvent.Set();
            }, e => {
                _platformSyncEvent.Set();
            });
        }

        /// <summary>
        /// Requires Android 11 (API R), because historical process exit reasons are not available
        /// before it. Each exit record newer than the stored "ExitInfoTimestamp" is handled once,
        /// oldest first. The query asks for at most one record for this app.
        /// </summary>
        private void SendAnrLogs() {
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.R) {
                return;
            }
            var am = _context.GetSystemService("activity").JavaCast<global::Android.App.ActivityManager>();
            am.SomeNotNull().MatchSome(am => {
                var lastTimestamp = Settings.Instance.GetValueOrDefault("ExitInfoTimestamp", 0L, "DroidReportPreferences");
                var exitReasons = am.GetHistoricalProcessExitReasons(null, 0, 1).OrderBy(x => x.Timestamp).Where(x => x.Timestamp > lastTimestamp);
                foreach (var exitInfo in exitReasons) {
                    // The timestamp is saved before the record is handled, so a record whose
                    // handling throws is still not picked up again on the next start.
                    Settings.Instance.AddOrUpdateValue("ExitInfoTimestamp", exitInfo.Timestamp, "DroidReportPreferences");
                    switch (exitInfo.Reason) {
                        case global::Android.App.ApplicationExitInfo.ReasonAnr:
                            HandleAnr(exitInfo);
                            break;
                    }
                }
            });
        }

        private void HandleAnr(global::Android.App.ApplicationExitInfo exitInfo) {
            // Records without a trace stream are skipped. The trace text is read in full and sent
            // together with an AnrException.
            exitInfo.TraceInputStream.SomeNotNull().MatchSome(stream => {
                using (var reader = new StreamReader(stream)) {
                    ((DroidLogService)DroidLogService.Instance).SendAnrLogs(this, new AnrException(), reader.ReadToEnd());
                }
            });
        }

        protected override IObservable<Unit> InitDb(bool shouldReportError) {
            // Platform info receives the application context before the base database setup runs.
            DroidPlatformInfo.Init(_context);
            return base.InitDb(shouldReportError);
        }

        private static void PostCoreInit() {
            var settings = IoCContainer.Instance.Resolve<ISettingsReader>();
            // On first run, the LAN locale is set from the country of the device's default locale.
            var firstRun = settings.GetSettings<bool>(c => c.FirstRun);
            if (firstRun) {
                var settingsWriter = IoCContainer.Instance.Resolve<ISettingsWriter>();
                settingsWriter.WriteSettings((Action<IAppConfig>)(config =>
                    config.UpdateLanLocale(Java.Util.Locale.Default.Country)));
            }
            EventHandlers.Init();
            var orientationService = IoCContainer.Instance.Resolve<IAppOrientationService>();
            LayoutInfo.Init(orientationService.CurrentOrientation);

            TimeStatsMigrationHandler.FixStatsMigration().RunInTaskObserveOnTask().Subscribe();

            IoCContainer.Instance.Resolve<IPushProperties>().Init();
            IoCContainer.Instance.Resolve<IPushService>().Init();

            // Falls back to AnonymousUserName when no user name is stored, so Sentry and
            // Crashlytics always receive an id.
            var userName = settings.GetSettings<Optional.Option<string>>(c => c.UserName).ValueOr(AnonymousUserName);
            SentryLogService.SetUserId(userName);
            IoCContainer.Instance.Resolve<Ralmetra.Crashlytics.ICrashlyticsClient>().SetUserId(userName);

            var autoSyncService = IoCContainer.Instance.Resolve<IAutoSyncService>();
            autoSyncService.Init();
            IoCContainer.Instance.Resolve<IKindleAutoSyncService>().Init();
            IoCContainer.Instance.Resolve<IKindleConnectionHandler>().Init();

            // Published last, after every service above has been initialized.
            AppInitialized.Publish();
        }
    }
}
