/*
 * Shared app plumbing lives here. App exposes its windows through a window-manager interface and
 * opens the first window. AppInfoStorage keeps version numbers and one-time check flags in the
 * shared Settings singleton under fixed string keys. AppIniter picks the UI theme from account
 * settings. AppStateNotificationService is a single lazily created instance that re-publishes app
 * initialization and state changes through replay subjects, so late subscribers still get the last
 * value.
 */
using Ralmetra;

namespace Ralmetra
{
    public partial class App : Microsoft.Maui.Controls.Application, Ralmetra.Navigation.IAppWindowManager
    {
        /// <summary>
        /// The explicit cast throws InvalidCastException if the runtime collection does not
        /// implement IReadOnlyList of Window.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<Microsoft.Maui.Controls.Window> Ralmetra.Navigation.IAppWindowManager.Windows { get => (System.Collections.Generic.IReadOnlyList<Microsoft.Maui.Controls.Window>) this.Windows; }

        /// <summary>
        /// Opens the given window and always returns Some of it, never None.
        /// </summary>
        private Optional.Option<Microsoft.Maui.Controls.Window> OpenInitialWindow(Microsoft.Maui.Controls.Window initialWindow)
        {
            this.OpenWindow(initialWindow);
            return Optional.OptionExtensions.Some<Microsoft.Maui.Controls.Window>(initialWindow);
        }
    }
    public class AppInfoStorage : Ralmetra.Mobile.Common.App.IAppInfoStorage
    {
        /// <summary>
        /// Sentinel for "no stored version"; the reads below pass -1 as a literal that has to stay
        /// equal to this value.
        /// </summary>
        private const int VersionUnknown = -1;
        private const string AppLastVersionKey = "app_last_version_key";
        private const string PreviousAppVersionKey = "prev_app_version_key";
        private const string WasReferralUrlCheckedKey = "was_referral_url_checked_key";
        private const string LastSentOsVersionKey = "last_sent_os_version_key";
        private const string WasPostNotificationsPermissionCheckedKey = "was_post_notifications_permission_checked_key";
        private readonly Ralmetra.Mobile.Common.App.IAppInfoService _appInfoService;
        private static Ralmetra.ISettings Settings { get => Ralmetra.Settings.Instance;  }

        public AppInfoStorage(Ralmetra.Mobile.Common.App.IAppInfoService appInfoService) => this._appInfoService = appInfoService;

        /// <summary>
        /// Saves the stored version as the previous one only when it exists and is lower than the
        /// current code, then always overwrites the last version. Example: stored 5, current 7
        /// gives previous 5 and last 7; stored 7, current 7 leaves previous untouched; on a first
        /// run no previous is written.
        /// </summary>
        public void StoreCurrentAppVersion()
        {
            this.AppLastVersion().MatchSome((System.Action<int>) (last =>
            {
                if (last >= this._appInfoService.VersionCode)
                    return;
                Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("prev_app_version_key", last);
            }));
            Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("app_last_version_key", this._appInfoService.VersionCode);
        }

        /// <summary>
        /// A missing key reads as -1, which becomes None, so the first launch reports no last
        /// version.
        /// </summary>
        public Optional.Option<int> AppLastVersion() => Optional.OptionExtensions.SomeWhen<int>(Ralmetra.AppInfoStorage.Settings.GetValueOrDefault("app_last_version_key", -1), (System.Func<int, bool>) (version => version != -1));

        public bool WasReferralUrlChecked => Ralmetra.AppInfoStorage.Settings.GetValueOrDefault("was_referral_url_checked_key", false);
        public void SetReferralUrlWasChecked() => Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("was_referral_url_checked_key", true);

        public void ResetReferralUrlWasChecked() => Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("was_referral_url_checked_key", false);

        /// <summary>
        /// Turns true once any older version has been recorded as previous, and stays true because
        /// nothing here clears that key.
        /// </summary>
        public bool IsAppUpdated()
        {
            return Ralmetra.AppInfoStorage.Settings.GetValueOrDefault("prev_app_version_key", -1) != -1;
        }

        public void SetLastSentOsVersion(string version) => Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("last_sent_os_version_key", version);

        /// <summary>
        /// The default is an empty string rather than null, so an unset key still yields Some with
        /// empty text, not None.
        /// </summary>
        public Optional.Option<string> LastSentOsVersion => Optional.OptionExtensions.SomeNotNull<string>(Ralmetra.AppInfoStorage.Settings.GetValueOrDefault("last_sent_os_version_key", string.Empty));

        public bool WasPostNotificationsPermissionChecked => Ralmetra.AppInfoStorage.Settings.GetValueOrDefault("was_post_notifications_permission_checked_key", false);
        public void SetWasPostNotificationsPermissionChecked() => Ralmetra.AppInfoStorage.Settings.AddOrUpdateValue("was_post_notifications_permission_checked_key", true);
    }
    public abstract class AppIniter : Ralmetra.Mobile.Platform.BaseAppIniter
    {
        /// <summary>
        /// Reads the account's Theme setting and applies the matching app theme.
        /// </summary>
        protected override void SetTheme(Ralmetra.Mobile.Db.Settings.ISettingsReader settingsReader) => Ralmetra.Theme.AppTheme.ThemeFor(settingsReader.GetSettings<Ralmetra.Mobile.Common.Data.UITheme>((System.Func<Ralmetra.Mobile.Db.Settings.Models.IAccountSettings, Ralmetra.Mobile.Common.Data.UITheme>) (s => s.Theme)));
    }
    public class AppStateNotificationService : IAppStateNotificationService, IAppStateNotificationController
    {
        /// <summary>
        /// Lazy creates the instance once, on first access to Instance, and is thread-safe in its
        /// default mode.
        /// </summary>
        private static readonly System.Lazy<AppStateNotificationService> _instance = new System.Lazy<AppStateNotificationService>((System.Func<AppStateNotificationService>) (() => new AppStateNotificationService()));
        /// <summary>
        /// A buffer of one lets subscribers that arrive after OnAppInitialized still receive the
        /// signal.
        /// </summary>
        private readonly System.Reactive.Subjects.ISubject<System.Reactive.Unit> _appInitializedStream = (System.Reactive.Subjects.ISubject<System.Reactive.Unit>) new System.Reactive.Subjects.ReplaySubject<System.Reactive.Unit>(1);
        /// <summary>
        /// Only the latest state is buffered, so a new subscriber first sees the current state.
        /// </summary>
        private readonly System.Reactive.Subjects.ISubject<AppState> _stateStream = (System.Reactive.Subjects.ISubject<AppState>) new System.Reactive.Subjects.ReplaySubject<AppState>(1);

        public static AppStateNotificationService Instance => AppStateNotificationService._instance.Value;

        private AppStateNotificationService()
        {
        }

        /// <summary>
        /// AsObservable hides the subject, so consumers can subscribe but cannot push values.
        /// </summary>
        public System.IObservable<System.Reactive.Unit> AppInitializedStream => System.Reactive.Linq.Observable.AsObservable<System.Reactive.Unit>((System.IObservable<System.Reactive.Unit>) this._appInitializedStream);

        public System.IObservable<AppState> StateStream => System.Reactive.Linq.Observable.AsObservable<AppState>((System.IObservable<AppState>) this._stateStream);

        /// <summary>
        /// Each call emits another Unit; nothing stops repeated signals.
        /// </summary>
        public void OnAppInitialized() => this._appInitializedStream.OnNext(System.Reactive.Unit.Default);

        public void OnAppStateChanges(AppState state) => this._stateStream.OnNext(state);
    }
}
