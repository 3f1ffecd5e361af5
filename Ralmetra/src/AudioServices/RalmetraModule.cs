/*
 * Wires the Android implementations of the audio player's and reader's services into the IoC
 * container. Most types are registered by interface for the container to build, and
 * ConstructorParameter supplies the application Context wherever a constructor takes an Android
 * Context. Some objects are created here instead and registered as constants under two or three
 * interfaces. Each of those interfaces then resolves to the same instance and shares its state;
 * one network-state object, for example, serves as both controller and observable service.
 */
using Daltevan.DownloadManager;
using Daltevan.DownloadManager.Android;
using Ralmetra.Activities;
using Ralmetra.Android.AudioPlayer;
using Ralmetra.Android.Eink;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Mobile.AudioPlayer;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Model.Settings;
using Ralmetra.Services;
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;

namespace Ralmetra.AudioServices
{
    public static class RalmetraModule
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterAsSingleton<INotificationIdProvider, NotificationIdProvider>();
            // Application.Context is used for every Context parameter in this method, so these
            // services hold the application-wide context rather than any Activity's.
            container.RegisterAsSingleton<IAudioNotificationBuilder, AudioNotificationBuilder>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IPublicationNavigationService, AndroidPublicationNavigationService>();
            container.RegisterType<IViewerTypeProvider, ViewerTypeProvider>();

            // This IAndroidNavigationService is a separate AndroidPublicationNavigationService
            // instance, built with its own ViewerTypeProvider rather than one from the container.
            // It shares no state with the IPublicationNavigationService singleton registered
            // above.
            var androidNavigationService = new AndroidPublicationNavigationService(new ViewerTypeProvider());
            container.RegisterConstant<IAndroidNavigationService>(androidNavigationService);

            container.RegisterAsSingleton<IDatabasePathProvider, DatabasePathProvider>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterType<ISQLitePlatform, SQLitePlatformAndroid>();
            container.RegisterType<IAudioTocItemAdapter, AudioTocItemAdapter>();

            // One dialog service backs three interfaces. The Ralmetra.Mobile.Dialogs namespace is
            // written out to pin which IDialogService is meant, since that namespace and
            // Ralmetra.Mobile.Common.Dialogs are both imported.
            var dialogService = new RalmetraDialogService();
            container.RegisterConstant<Ralmetra.Mobile.Dialogs.IDialogService>(dialogService);
            container.RegisterConstant<IRalmetraDialogService>(dialogService);
            container.RegisterConstant<IAndroidDialogService>(dialogService);
            container.RegisterAsSingleton<ISettingsViewModel, SettingsViewModel>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IBookSettingsViewModel, BookSettingsViewModel>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IAudiobookSettingsViewModel, AudiobookSettingsViewModel>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IAccountFragmentViewModel, AccountFragmentViewModel>();

            container.RegisterAsSingleton<IStorageManager, AndroidStorageManager>();
            // The network service is seeded with the connection state at the moment this method
            // runs. Later changes reach it through its INetworkStateController side or
            // CheckNetworkState, and readers observe them through INetworkStateService on the same
            // object.
            var manager = global::Android.Net.ConnectivityManager.FromContext(global::Android.App.Application.Context);
            var androidNetworkStateService = new AndroidNetworkStateService(manager.ActiveNetworkInfo);
            container.RegisterConstant<INetworkStateController>(androidNetworkStateService);
            container.RegisterConstant<INetworkStateService>(androidNetworkStateService);
            container.RegisterConstant<ILocalize>(new AndroidLocalize());

            container.RegisterType<IBookmarkRepository, AndroidBookmarkRepository>();

            container.RegisterAsSingleton<IDownloadServiceController, DownloadServiceController>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IAudioFilesDownloadManager, AudioFilesDownloadManager>();
            container.RegisterAsSingleton<ICoverFilesDownloadManager, CoverFilesDownloadManager>();


            // The sync wrapper and the rating service are each shared between two interfaces, so a
            // change made through one interface is visible through the other.
            var syncManagerWrapper = new SyncManagerWrapper();
            container.RegisterConstant<ISyncManager>(syncManagerWrapper);
            container.RegisterConstant<ISynchrobookNotificationService>(syncManagerWrapper);

            var bookRatingService = new BookRatingService();
            container.RegisterConstant<IBookRatingService>(bookRatingService);
            container.RegisterConstant<IBookRatingController>(bookRatingService);

            container.RegisterAsSingleton<IRalmetraPlaybackService, RalmetraPlaybackService>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterAsSingleton<IAudioFileProvider, AndroidAudioFileProvider>();
            container.RegisterAsSingleton<IAudioTocService, AudioTocService>();
            container.RegisterType<IAudioContentService, AudioContentService>();

            var audioSettingsProvider = new AudioSettingsProvider();
            container.RegisterConstant<IAudioSettingsProvider>(audioSettingsProvider);
            // The notification service is built over the same settings provider registered just
            // above, so the provider resolved from the container and the notification service see
            // the same settings.
            var audiobookSettingsNotificationService = new AudiobookSettingsNotificationService(audioSettingsProvider);
            container.RegisterConstant<IAudiobookSettingsNotificationController>(audiobookSettingsNotificationService);
            container.RegisterConstant<IAudiobookSettingsNotificationService>(audiobookSettingsNotificationService);

            // One app-state object is both the controller that is told about state changes and the
            // service that reports them.
            var androidAppStateService = new AndroidAppStateService();
            container.RegisterConstant<IAppStateController>(androidAppStateService);
            container.RegisterConstant<IAppStateService>(androidAppStateService);

            container.RegisterAsSingleton<ICountryLocator, AndroidCountryLocator>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
            container.RegisterConstant<IAndoidSleepModeSettingService>(new AndoidSleepModeSettingService());

            container.RegisterAsSingleton<ICountryLocalize, CountryLocalize>();
            container.RegisterType<IBookDownloadService, AndroidBookDownloadService>();
            container.RegisterAsSingleton<ISynchrobooksService, SynchrobooksService>();

            // The two dialog view provider interfaces are registered separately, each with its own
            // Context parameter; nothing here ties them to one shared instance.
            container.RegisterType<IAndroidDialogViewProvider, AndroidDialogViewProvider>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
			container.RegisterType<IDialogViewProvider, AndroidDialogViewProvider>(new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
			container.RegisterType<IVersionInfo, VersionInfoWrapper>();
        }
    }
}
