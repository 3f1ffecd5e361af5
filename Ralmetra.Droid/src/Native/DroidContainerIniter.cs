/*
 * Registers the Android implementations of the app's services in the shared IoC container and
 * builds that container when none exists. InitContainer checks IoCContainer.Instance under a lock
 * and, only when it is null, runs ContainerIniter.Setup, then the native registrations, then
 * ContainerIniter.RegisterCommonDependencies. The native pass has three steps: it gives
 * SingletonFactory a constructor for each shared type, maps interfaces onto types or factory
 * lambdas, and adds named event handlers. Many lambdas return SingletonFactory.Instance<T>() or a
 * static Instance property, so several interfaces are served by the same lookup.
 */
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Optional;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dialogs;
using Ralmetra.Player;
using Ralmetra.RateApp;
using Ralmetra.Sharing;
using Ralmetra.Droid.Comm.Client;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Dialogs;
using Ralmetra.Droid.Native.Store;
using Ralmetra.Droid.Notifications;
using Ralmetra.Droid.Player;
using Ralmetra.Droid.RateApp;
using Ralmetra.Droid.Sharing;
using Ralmetra.Droid.Sync;
using Ralmetra.Droid.UI;
using Ralmetra.Droid.Viewer;
using Ralmetra.Droid.Viewer.Font.TTF;
using Ralmetra.Droid.Showcase;
using Ralmetra.Mobile.Analytics;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle.Notification;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Position;
using Ralmetra.Mobile.UI;
using Ralmetra.Store;
using Ralmetra.Viewer;
using Ralmetra.Viewer.Font.TTF;

namespace Ralmetra.Droid.Native
{
    public static class DroidContainerIniter
    {
        /// <summary>
        /// There are two separate locks. InitSync serializes InitContainer and RegisterSync
        /// serializes RegisterNativeDependencies. InitContainer calls the latter while holding
        /// InitSync, so on that path the locks are always taken in that order.
        /// </summary>
        private static readonly object InitSync = new object();
        private static readonly object RegisterSync = new object();

        /// <summary>
        /// Marks that native registration has begun in this process. It is set before any
        /// registration runs, so if one throws, later calls still return early and do not retry.
        /// </summary>
        private static volatile bool _alreadyRegistered;

        /// <summary>
        /// Runs its body at most once per process, whether it is reached through InitContainer or
        /// called directly. Factory methods are recorded before the container registrations so that
        /// the SingletonFactory.Instance&lt;T&gt;() calls inside registration lambdas have a
        /// constructor when those lambdas later run. Event handlers come last.
        /// </summary>
        public static void RegisterNativeDependencies()
        {
            lock (RegisterSync)
            {
                if (_alreadyRegistered) return;
                _alreadyRegistered = true;

                RegisterFactoryMethods();

                IContainer container = IoCContainer.Instance;
                RegisterDependencies(container);
                RegisterEventHandlers(container);
            }
        }

        /// <summary>
        /// Tells SingletonFactory how to build each type that is later fetched with
        /// SingletonFactory.Instance&lt;T&gt;(). Constructors that take IoCContainer.Instance read
        /// that property when the lambda runs, not here. They therefore get whatever container
        /// exists at build time.
        /// </summary>
        private static void RegisterFactoryMethods()
        {
            SingletonFactory.FactoryMethod(() => new DroidRateAppService());
            SingletonFactory.FactoryMethod(() => new DroidTypefaceManager());
            SingletonFactory.FactoryMethod(() => new DroidSyncErrorHandler(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new DroidExternalBrowserService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new DroidPlaybackService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new AudioFilesDownloadManager(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new PublicationFileService());
            SingletonFactory.FactoryMethod(() => new PositionSyncService(IoCContainer.Instance));
            // This factory and the handler factories below (AudioEndedHandler,
            // PlayerResumeHandler, AutofillHandler) back the named IHandleEvent registrations in
            // RegisterEventHandlers.
            SingletonFactory.FactoryMethod(() => new Handlers.DroidStatusBarStyleHandler());
            SingletonFactory.FactoryMethod(() => new DroidHttpHandlerFactory());
            SingletonFactory.FactoryMethod(() => new Ralmetra.Handlers.AudioEndedHandler(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new Ralmetra.Handlers.ViewEvent.Player.PlayerResumeHandler(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new DroidStoreService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new DroidBluetoothConnectionService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new Push.DroidPushService(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new NotificationHelper());
            SingletonFactory.FactoryMethod(() => new DroidPlatformInfo());
            SingletonFactory.FactoryMethod(() => new DroidCoverConverter());
            SingletonFactory.FactoryMethod(() => new PublicationDownloadManager(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new LogoutWorkflow(IoCContainer.Instance));
            SingletonFactory.FactoryMethod(() => new Ralmetra.Handlers.AutofillHandler());
        }

        /// <summary>
        /// Uses three registration forms. RegisterConstant stores a value that already exists.
        /// RegisterType&lt;I, T&gt; maps an interface onto a concrete type.
        /// RegisterType&lt;I&gt;(lambda) runs the lambda when the interface is resolved. For
        /// example, IScreenInfo and IDroidScreenInfo both resolve to DroidScreenInfo.Instance, so
        /// one static property serves two interfaces.
        /// </summary>
        private static void RegisterDependencies(IContainer container)
        {
            // Application.Context is captured now, as a constant, and every resolve of Context
            // returns this same value.
            container.RegisterConstant<Context>(Application.Context);
            container.RegisterConstant<IScheduleProvider>(ScheduleProvider.Instance);
            // The ScheduleProvider instance registered just above is initialized here, during
            // registration, and not on first resolve.
            ScheduleProvider.Instance.Init(false);

            container.RegisterType<IViewerScreenManager, Viewer.DroidViewerScreenManager>();
            container.RegisterType<IViewerNavigationService>(() => DroidViewerNavigationService.Instance); 
            container.RegisterType<INGraphicsCanvasWrapper, DroidNGraphicsCanvasWrapper>();
            container.RegisterType<IScreenInfo>(() => DroidScreenInfo.Instance);
            container.RegisterType<IDroidScreenInfo>(() => DroidScreenInfo.Instance);
            container.RegisterType<ILayoutInfo>(() => LayoutInfo.Instance);
            container.RegisterType<IClipboardService, DroidClipboardService>();
            container.RegisterType<IDroidNativeNavigationService>(() => DroidNativeNavigationService.Instance);
            container.RegisterType<INativeNavigationService>(() => DroidNativeNavigationService.Instance);
            container.RegisterType<ILogService>(() => DroidLogService.Instance);
            container.RegisterType<Ralmetra.Log.ISentryLogService>(() => DroidLogService.Instance);
            container.RegisterType<ITtfPreviewImageGenerator, DroidTtfPreviewImageGenerator>();
            container.RegisterType<Ralmetra.Mobile.Platform.IAppIniter>(() => DroidAppIniter.Instance);
            container.RegisterType<IDialogService>(() => DroidDialogService.Instance);
            container.RegisterType<IRalmetraDialogService>(() => DroidDialogService.Instance);
            container.RegisterType<ISnackBarService>(() => DroidDialogService.Instance);
            container.RegisterType<INativeDialogService>(() => DroidNativeDialogService.Instance);
            // Both cover converter interfaces resolve through the same
            // SingletonFactory.Instance<DroidCoverConverter>() call. The same pairing appears
            // below for the notification helpers, the HTTP handler factories and the Bluetooth
            // service.
            container.RegisterType<ICoverConverter>(() => SingletonFactory.Instance<DroidCoverConverter>());
            container.RegisterType<IKindleCoverConverter>(() => SingletonFactory.Instance<DroidCoverConverter>());
            container.RegisterType<IDatabasePathProvider>(() => DroidDatabasePathProvider.Instance);
            container.RegisterType<IPublicationFileService>(() => SingletonFactory.Instance<PublicationFileService>());
            container.RegisterType<IFontFileService, FontFileService>();

            // Platform module configuration is handed IoCContainer.Instance and not the container
            // parameter. When reached from RegisterNativeDependencies the two are the same object,
            // so its registrations go into the same container in the middle of this sequence.
            DroidPlatformModuleConfiguration.ConfigureContainer(IoCContainer.Instance);

            container.RegisterType<INotificationHelper>(() => SingletonFactory.Instance<NotificationHelper>());
            container.RegisterType<IKindleNotificationHelper>(() => SingletonFactory.Instance<NotificationHelper>());
            container.RegisterType<IRalmetraPlaybackService>(() => SingletonFactory.Instance<DroidPlaybackService>());
            container.RegisterType<Core.AudioPlayer.Services.Player.IAudioLibrary>(() => Core.AudioPlayer.Services.Player.BassAudioLibrary.Instance);
            container.RegisterType<IAudioNotificationBuilder, AudioNotificationBuilder>();
            container.RegisterType<IPlayerNavigationService>(() => DroidPlaybackNavigationService.Instance);
            container.RegisterType<ITelephonyManager>(() => Common.DroidTelephonyManager.Instance);
            container.RegisterType<IDeviceInfo>(() => Common.DroidDeviceInfo.Instance);
            container.RegisterType<INativeErrorTranslator, DroidErrorTranslator>();
            container.RegisterType<ILocalize>(() => Localize.Instance);
            // Both key provider interfaces map to the DroidKeyProvider type and not to a shared
            // instance.
            container.RegisterType<IKeyProvider, DroidKeyProvider>();
            container.RegisterType<IKindleKeyProvider, DroidKeyProvider>();
            // Each connection lambda resolves its connection settings when it runs. The server
            // address is therefore read at resolve time, not when this registration is made.
            container.RegisterType<IExtendedCoreConnection>(() =>
            {
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                return new DroidExtendedCoreConnection(connectionSettings.ServerAddress);
            });
            container.RegisterType<IExtendedCatalogueConnection>(() =>
            {
                var connectionSettings = IoCContainer.Instance.Resolve<IConnectionSettings>();
                // The port is the connection settings' one; the timeout is fixed here.
                return new ExtendedCatalogueConnection(connectionSettings.ServerAddress, connectionSettings.ServerPort, 30000);
            });
            // The Kindle connections read IKindleConnectionSettings but build the same concrete
            // classes as the two registrations above. The catalogue one gets the same fixed 30000
            // timeout.
            container.RegisterType<IKindleCoreConnection>(() =>
            {
                var connectionSettings = IoCContainer.Instance.Resolve<IKindleConnectionSettings>();
                return new DroidExtendedCoreConnection(connectionSettings.ServerAddress);
            });
            container.RegisterType<IKindleCatalogueConnection>(() =>
            {
                var connectionSettings = IoCContainer.Instance.Resolve<IKindleConnectionSettings>();
                return new ExtendedCatalogueConnection(connectionSettings.ServerAddress, connectionSettings.ServerPort, 30000);
            });
            container.RegisterType<IAppOrientationService>(() => DroidAppOrientationService.Instance);
            container.RegisterType<IAppInfoService, DroidAppInfoService>();
            container.RegisterType<ICookieManager, Common.DroidCookieManager>();
            container.RegisterType<IAnalyticsClient>(() => DroidAnalyticsClient.Instance);
            container.RegisterType<Ralmetra.Crashlytics.ICrashlyticsClient>(() => DroidCrashlyticsClient.Instance);
            container.RegisterType<Ralmetra.Sync.IPreparingContentErrorHandler>(() => DroidPreparingContentErrorHandler.Instance);
            container.RegisterType<IShareService, DroidShareService>();
            container.RegisterType<IStoryImageBuilder, DroidStoryImageBuilder>();
            container.RegisterType<Ralmetra.Controls.OnBoarding.IOnBoardingService>(() => DroidOnBoardingService.Instance);
            container.RegisterType<IHttpHandlerFactory>(() => SingletonFactory.Instance<DroidHttpHandlerFactory>());
            container.RegisterType<Ralmetra.Kindle.Common.IKindleHttpHandlerFactory>(() => SingletonFactory.Instance<DroidHttpHandlerFactory>());
            container.RegisterType<ICountryService>(() => ChooseCountry.DroidCountryService.Instance);
            container.RegisterType<IDroidTypefaceManager>(() => SingletonFactory.Instance<DroidTypefaceManager>());
            container.RegisterType<IAccessibilityService, DroidAccessibilityService>();
            container.RegisterType<IExternalBrowserService>(() => SingletonFactory.Instance<DroidExternalBrowserService>());
            container.RegisterType<IExternalEmailService, DroidExternalEmailService>();
            container.RegisterType<IRateAppService, DroidRateAppService>();
            container.RegisterType<IAudioFilesDownloadManager>(() => SingletonFactory.Instance<AudioFilesDownloadManager>());
            container.RegisterType<IPositionSyncService>(() => SingletonFactory.Instance<PositionSyncService>());
            container.RegisterType<Ralmetra.Push.IPushService>(() => SingletonFactory.Instance<Push.DroidPushService>());
            container.RegisterType<IPublicationDownloadManager>(() => SingletonFactory.Instance<PublicationDownloadManager>());
            container.RegisterType<Ralmetra.Push.IPushNotificationService, Push.DroidPushNotificationService>();
            container.RegisterType<IVisualElementHelper, DroidVisualElementHelper>();
            // The same SingletonFactory.Instance<DroidBluetoothConnectionService>() call backs
            // both the connection service and the connection controller.
            container.RegisterType<IBluetoothConnectionService>(() => SingletonFactory.Instance<DroidBluetoothConnectionService>());
            container.RegisterType<IBluetoothConnectionController>(() => SingletonFactory.Instance<DroidBluetoothConnectionService>());
            // Car, audio-browser, playback-state and store registrations are added at this point
            // through RegisterAudioMedia.
            RegisterAudioMedia(container);
            container.RegisterType<AudioBrowser.IAudioBrowseTree, AudioBrowser.AudioBrowseTree>();
            container.RegisterType<MainMenu.Settings.IBluetoothPermissionService, DroidBluetoothPermissionService>();
            container.RegisterType<ILogoutWorkflow>(() => SingletonFactory.Instance<LogoutWorkflow>());
            container.RegisterType<IAutofillManager, DroidAutofillManager>();
            container.RegisterType<Ralmetra.Mobile.Platform.IHapticFeedbackService, DroidHapticFeedbackService>();
        }
        
        /// <summary>
        /// Groups the car and audio-browser services, the playback state builder and the store
        /// services. IStoreService resolves through the DroidStoreService factory method recorded
        /// in RegisterFactoryMethods. IStoreViewModel is mapped to ForceLoginStoreViewModel.
        /// </summary>
        private static void RegisterAudioMedia(IContainer container)
        {
            container.RegisterType<Car.ICarAvailabilityService, AudioBrowser.AndroidAutoAvailabilityService>();
            container.RegisterType<Car.ICarEventsManager, AudioBrowser.AudioBrowserEventsManager>();
            container.RegisterType<Car.IMediaPublicationOpenHandler, AudioBrowser.DroidMediaPublicationOpenHandler>();
            container.RegisterType<IPlaybackStateBuilder, DroidPlaybackStateBuilder>();
            container.RegisterType<Car.IAudioNotReadyService, AudioBrowser.DroidAudioNotReadyService>();
            container.RegisterType<IStoreService>(() => SingletonFactory.Instance<DroidStoreService>());
            container.RegisterType<IStoreNavigationService, DroidStoreNavigationService>();
            container.RegisterType<IStoreViewModel, ForceLoginStoreViewModel>();
        }
        
        /// <summary>
        /// Registers four objects under the one IHandleEvent interface, told apart by the name
        /// string passed as the second argument, and each name matches its class name. A new
        /// handler needs its own factory method in RegisterFactoryMethods and a distinct name here.
        /// With a reused name, both entries would sit under the same interface and name.
        /// </summary>
        private static void RegisterEventHandlers(IContainer container)
        {
            container.RegisterType<Ralmetra.Handlers.IHandleEvent>(
                () => SingletonFactory.Instance<Handlers.DroidStatusBarStyleHandler>(), "DroidStatusBarStyleHandler"
            );
            container.RegisterType<Ralmetra.Handlers.IHandleEvent>(
                () => SingletonFactory.Instance<Ralmetra.Handlers.AudioEndedHandler>(), "AudioEndedHandler"
            );
            container.RegisterType<Ralmetra.Handlers.IHandleEvent>(
                () => SingletonFactory.Instance<Ralmetra.Handlers.ViewEvent.Player.PlayerResumeHandler>(), "PlayerResumeHandler"
            );
            container.RegisterType<Ralmetra.Handlers.IHandleEvent>(
                () => SingletonFactory.Instance<Ralmetra.Handlers.AutofillHandler>(), "AutofillHandler"
            );
        }

        /// <summary>
        /// Entry point that makes sure a configured container exists. Setup must run before
        /// RegisterNativeDependencies, because that method reads IoCContainer.Instance and
        /// registers into it. Common dependencies are registered after the native ones. When a
        /// container already exists, nothing is registered and only a debug line is logged.
        /// </summary>
        public static void InitContainer()
        {
            nameof(DroidContainerIniter).LogDebug("InitContainer");
            lock (InitSync)
            {
                // SomeNotNull wraps the instance as Some when it is non-null and as None when it
                // is null. Match runs the first lambda for Some and the second for None.
                IoCContainer.Instance.SomeNotNull().Match(_ =>
                {
                    nameof(DroidContainerIniter).LogDebug("InitContainer - container has an instance");
                }, () =>
                {
                    nameof(DroidContainerIniter).LogDebug("InitContainer - container is none, creating new adapter");
                    ContainerIniter.Setup();
                    // If native registration already ran earlier in the process, this call returns
                    // at once because of _alreadyRegistered. Only Setup and the common
                    // registrations then take effect.
                    RegisterNativeDependencies();
                    ContainerIniter.RegisterCommonDependencies();
                });
            }
        }
    }
}
