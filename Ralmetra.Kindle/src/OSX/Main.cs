using AppKit;
using Foundation;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Download;
using static Ralmetra.Kindle.Common.Events.DomainEvents;
using Ralmetra.Kindle.Common.Handlers;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Tools;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.FileSystem;
using Ralmetra.Kindle.MacUsb;
using Ralmetra.Kindle.OSX.Log;
using Ralmetra.Kindle.OSX.Sync;
using Ralmetra.Kindle.OSX.Update;
using Ralmetra.Kindle.OSX.Widgets;
using Ralmetra.Kindle.OSX.Widgets.SearchEntry;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Ralmetra.Kindle.Common.Data;
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Reactive.Linq;
using Sparkle;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using System.Reactive;
using CoreGraphics;

namespace Ralmetra.Kindle.OSX
{
    internal static class MainClass
    {
        private static void Main(string[] args)
        {
            var logDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralmetra dla Kindle/logs");
            if (!Directory.Exists(logDirPath))
            {
                Directory.CreateDirectory(logDirPath);
            }

            log4net.GlobalContext.Properties["LogsDirPath"] = logDirPath;

            XmlConfigurator.Configure();
            var isSilent = args != null && args.Any(arg => arg == "--silent");
            // A folder named on the command line stands for the mounted Kindle volume.
            var kindleFolder = args?.FirstOrDefault(arg => !arg.StartsWith("--", StringComparison.Ordinal));

            Xwt.Mac.MacEngine.DelegateRequested = isGuest => new AppDelegate(true, isSilent, kindleFolder);

            Xwt.Application.Initialize(Xwt.ToolkitType.XamMac);

            Xwt.Backends.ToolkitEngineBackend.GetToolkitBackend<Xwt.Mac.MacEngine>().RegisterBackend<IBooksGridViewBackend, BooksGridViewBackend>();
            Xwt.Backends.ToolkitEngineBackend.GetToolkitBackend<Xwt.Mac.MacEngine>().RegisterBackend<ISearchEntryBackend, SearchEntryBackend>();

            
            Xwt.Application.Run();
        }
    }

    [Register("MainWindow")]
    public class MainWindow : NSWindow
    {
        public MainWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindow(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    [Register("MainWindowController")]
    public class MainWindowController : NSWindowController
    {
        public MainWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindowController(NSCoder coder) : base(coder)
        {
        }

        public MainWindowController() : base("MainWindow")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public new MainWindow Window
        {
            get { return (MainWindow)base.Window; }
        }
    }

    [Register("AppDelegate")]
    public class AppDelegate : Xwt.Mac.AppDelegate
    {
        NSMenu menu;
        NSMenuItem loginItem;
        NSMenuItem syncItem;
        NSMenuItem exitItem;
        NSMenuItem openRalmetraItem;
        NSMenuItem aboutItem;
        NSMenuItem optionsItem;
        NSMenuItem openAppItem;
        NSMenuItem updateItem;

        NSStatusBar statusBar;
        NSStatusItem statusItem;

        Controller controller;
        IUIDispatcher dispatcher;
        IKindleDatabase db;
        SUUpdater updater;

        private ICountryService _countryService;
        private ICoverDownloadManager _coverDownloadManager;
        private ICoverDownloadService _coverDownloadService;

        readonly bool isSilentLaunch;
        readonly string mountedKindleFolder;

        public AppDelegate() : base(true)
        {
        }

        public AppDelegate(bool launched, bool isSilent = false, string kindleFolder = null) : base(launched)
        {
            isSilentLaunch = isSilent;
            mountedKindleFolder = kindleFolder;
        }

        (nint major, nint minor, nint patch) GetOSVersion()
        {
            var osVersionString = NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
            const string regex = @"10\.9(\.(?<patch>[0-9]+))*";
            var match = new Regex(regex).Match(osVersionString);
            if (match.Success)
            {
                if (int.TryParse(match.Groups["patch"].Value, out var patch))
                {
                    return (10, 9, patch);
                }

                return (10, 9, 0);
            }

            var version = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            return (version.Major, version.Minor, version.PatchVersion);
        }

        bool IsSierraOrHigher
        {
            get
            {
                (nint major, nint minor, nint _) = GetOSVersion();
                return major > 10 || (major == 10 && minor >= 12);
            }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                MacLogService.Instance.Init(this);
                this.LogTrace("Firing base.DidFinishLaunching");
                base.DidFinishLaunching(notification);
                this.LogTrace("Ended base.DidFinishLaunching");

                if (IsAnotherInstanceRunning())
                {
                    this.LogTrace("Ralmetra for Kindle is already running.");
                    NSApplication.SharedApplication.Terminate(this);
                    return;
                }

                dispatcher = new XwtDispatcher();

                IUsbHandler usbHandler = new MacUsbHandler(dispatcher) { MountedKindleFolder = mountedKindleFolder };
                string path = Configuration.GetConfigString("store.location", null);
                IBooksStorage bookStorage = path != null ? new BookStorage(path) : new BookStorage();
                // MacSecurity reads the Mac's serial through IOKit, which only macOS has.
                IDbSecurity security = OperatingSystem.IsMacOS() ? new MacSecurity() : new DummySecurity();
                IDbSerializer serializer = new PlainSerializer();
                serializer = new EncryptedSerializerDecorator(serializer, security);
                db = new JsonDb(serializer, bookStorage.GetAbsolutePath("db.json"));

                LogExtensions.SetUserId(GetUserName());
                IMobiTextLengthRetriever lengthRetriever = new DefaultLengthRetriever();
                var connectionSettings = new ConnectionSettings(db);
                var connectionFactory = new ConnectionFactory(connectionSettings);

                var resolverProperties = new ResolverProperties(db);
                var resolverSynchronizer = new ResolverSynchronizer(connectionFactory, resolverProperties, db);
                var resolverHandler = new SyncResolverHandler(resolverSynchronizer);
                resolverSynchronizer.Init();

                _countryService = new MacCountryService(connectionFactory, db);
                _coverDownloadManager = new CoverDownloadManager();
                _coverDownloadService = new CoverDownloadService(bookStorage, _coverDownloadManager);

                db.User.SomeNotNull().MatchSome(user =>
                {
                    db.App.Country.MatchSome(country =>
                    {
                        _countryService.ChangeUiToCountry(country);
                    });
                });

                var synchronizer =
                    new SyncManager(bookStorage,
                        db,
                        security,
                        Platform.MacOs,
                        connectionFactory,
                        connectionSettings,
                        _countryService,
                        _coverDownloadService);

                synchronizer.OnUnlimitedStateUpdate += Sync_OnUnlimitedStateUpdate;

                var updater = new MacUpdateChecker();

                this.updater = new SUUpdater();
                this.updater.AutomaticallyChecksForUpdates = db.App.IsAutoUpdate;
                this.updater.AutomaticallyDownloadsUpdates = db.App.IsAutoUpdate;
                this.updater.UpdateCheckInterval = 60 * 60;

                this.LogTrace("Creating Controller");
                controller = new Controller(
                    usbHandler,
                    synchronizer,
                    connectionFactory,
                    bookStorage,
                    db,
                    security,
                    lengthRetriever,
                    dispatcher,
                    updater,
                    connectionSettings,
                    _countryService,
                    _coverDownloadService);
                controller.OnSynchronizationStart += () => ToggleSyncMenuItemEnabled(false);
                controller.OnKindleSynchronizationStart += () => ToggleSyncMenuItemEnabled(false);
                controller.OnSynchronizationFinished += (state) => ToggleSyncMenuItemEnabled(true);
                controller.OnSynchronizationInterrupted += () => ToggleSyncMenuItemEnabled(true);
                controller.OnUserDataUpdated += (state) => ToggleSyncMenuItemEnabled(true);
                controller.OnShowNotification += DispatchShowNotification;
                controller.OnLogout += UpdateTrayMenu;
                controller.OnLogin += UpdateTrayMenu;
                controller.OnChangedAutoStart += SetAutoStart;
                controller.OnAutoUpdateChanged += (value) =>
                {
                    this.updater.AutomaticallyChecksForUpdates = value;
                    this.updater.AutomaticallyDownloadsUpdates = value;
                };
                controller.OnExitRequested += () => ExitEventHandler(controller, null);
                controller.OnUpdateRequested += () => UpdateEventHandler(this, null);

                SetAutoStart(false);
                SetAutoStart(db.App.IsAutoStart);

                InitializeTrayMenu();
                
                Observable
                    .Merge(
                        Ralmetra.Kindle.Utils.Client.EventsHub
                            .EventsStream<CountryChanged>()
                            .Select(_ => Unit.Default),
                        Ralmetra.Kindle.Utils.Client.EventsHub
                            .EventsStream<UiCultureChanged>()
                            .Select(_ => Unit.Default)
                    )
                    .Subscribe(_ =>
                    {
                        UpdateTrayMenu();
                    });

                this.LogTrace("Firing AppLoaded");
                AppLoaded(isSilentLaunch);
            }
            catch (Exception e)
            {
                this.LogReport(e, nameof(DidFinishLaunching));
            }
        }

        private bool IsAnotherInstanceRunning()
        {
            NSRunningApplication[] runningApplications = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
            return runningApplications.Count() > 1;
        }

        void InitializeTrayMenu()
        {
            this.LogTrace("Creating status bar icon");
            // creating a status bar Item
            statusBar = NSStatusBar.SystemStatusBar;
            statusItem = statusBar.CreateStatusItem(NSStatusItemLength.Square);

            this.LogTrace("Creating status bar images");
            // setting an image for the status bar
            NSImage light = new NSImage("Content/favicon_w.png");
            light.Template = true;
            NSImage dark = new NSImage("Content/favicon_b.png");
            dark.Template = true;

            this.LogTrace("Setting status bar options");
            statusItem.Image = dark;
            statusItem.AlternateImage = light;
            statusItem.HighlightMode = true;

            if (IsSierraOrHigher)
            {
                statusItem.Visible = true;
            }

            this.LogTrace("Creating status bar menu");
            // creating a menu
            menu = new NSMenu();
            loginItem = new NSMenuItem(TextResources.Login, LoginEventHandler);
            syncItem = new NSMenuItem(TextResources.Synchronize, SyncEventHandler);
            exitItem = new NSMenuItem(TextResources.Exit, ExitEventHandler);
            openRalmetraItem = new NSMenuItem(TextResources.OpenRalmetra, OpenRalmetraEventHandler);
            openAppItem = new NSMenuItem(TextResources.OpenApp, OpenAppEventHandler);
            aboutItem = new NSMenuItem(TextResources.About, AboutEventHandler);
            optionsItem = new NSMenuItem(TextResources.Settings, SettingsEventHandler);
            updateItem = new NSMenuItem(TextResources.Update, UpdateEventHandler);

            menu.AddItem(loginItem);
            menu.AddItem(openRalmetraItem);
            menu.AddItem(openAppItem);
            menu.AddItem(syncItem);
            menu.AddItem(aboutItem);
            menu.AddItem(optionsItem);
            menu.AddItem(updateItem);
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(exitItem);
            menu.AutoEnablesItems = false;

            // Adding the Item to the menu
            statusItem.Menu = menu;

            UpdateTrayMenu();

            this.LogTrace("Status bar icon created");
        }

        void UpdateTrayMenu()
        {
            bool isCountryChosen = _countryService.IsCountryChosen();

            loginItem.Title = TextResources.Login;
            syncItem.Title = TextResources.Synchronize;
            exitItem.Title = isCountryChosen ? TextResources.Exit : TextResources.NeutralExit;
            openRalmetraItem.Title = isCountryChosen ? TextResources.OpenRalmetra : TextResources.NeutralOpenRalmetra;
            openAppItem.Title = TextResources.OpenApp;
            aboutItem.Title = isCountryChosen ? TextResources.About : TextResources.NeutralAbout;
            optionsItem.Title = TextResources.Settings;
            updateItem.Title = TextResources.Update;

            SetMenuItemsVisibility(isCountryChosen);
        }

        async void AppLoaded(bool isSilent)
        {
            this.LogTrace($"AppLoaded start {nameof(isSilent)}={isSilent}");

            // czekanie az zostanie zainicjalizowany glowny kontekst XWT
            var loopStart = DateTime.Now;
            var loadTimeout = TimeSpan.FromMinutes(1);

            while (Xwt.Application.MainLoop == null)
            {
                if (DateTime.Now - loopStart > loadTimeout)
                {
                    throw new TimeoutException("Xwt.Application loading timeout.");
                }
                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            dispatcher.RunOnUIThread(async s => await controller.Loaded(isSilent), null);
        }

        void OpenApplicationWindow()
        {
            void ifSome(User user)
            {
                controller.ShowMainWindow();
            }

            void ifNone()
            {
                controller.ShowStartWindow();
            }
                
            db.User.SomeNotNull()
                    .Match(ifSome, ifNone);
        }

        void SetMenuItemsVisibility(bool isCountryChosen)
        {
            bool isLoggedIn = db.User.SomeNotNull()
                .Map(_ => true)
                .ValueOr(false);
            loginItem.Hidden = isLoggedIn || !isCountryChosen;

            syncItem.Hidden = !isLoggedIn;
            syncItem.Enabled = isLoggedIn;

            updateItem.Hidden = !isCountryChosen;
            openRalmetraItem.Hidden = isLoggedIn;

            optionsItem.Hidden = !isCountryChosen;
            openAppItem.Hidden = !isLoggedIn;
        }

        async void Sync(object sender, EventArgs e)
        {
            await controller.Synchronize(true);
        }

        async void ExitEventHandler(object sender, EventArgs e)
        {
            this.LogTrace("Shutting down");

            if (IsSierraOrHigher)
            {
                 statusItem.Visible = false;
            }

            statusBar.RemoveStatusItem(statusItem);
            _coverDownloadService.StopDownload();
            await controller.SaveState();
            controller.Dispose();
            Xwt.Application.Exit();
            Dispose();
        }

        private void Sync_OnUnlimitedStateUpdate(AbstractUnlimitedResponse response)
        {
            UpdateTrayMenu();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                this.LogTrace("Disposing");
                controller.Dispose();
                Xwt.Application.Dispose();
            }

            base.Dispose(disposing);
        }

        void LoginEventHandler(object sender, EventArgs e)
        {
            controller.ShowLoginWindow(Option.None<IMountedDevice>());
        }

        async void SyncEventHandler(object sender, EventArgs e)
        {
            await controller.Synchronize(true);
        }

        void LoginView_OnLoginSuccess(object sender, EventArgs e)
        {
            UpdateTrayMenu();
        }

        void ToggleSyncMenuItemEnabled(bool isEnabled)
        {
            syncItem.Enabled = isEnabled;
        }

        Task DispatchShowNotification(string title, string text, bool isError = false)
        {
            dispatcher.RunOnUIThread(async s => await ShowNotification(title, text, isError), null);

            return Task.FromResult(0);
        }

        Task ShowNotification(string title, string text, bool isError = false)
        {
            NSUserNotification notification = null;
            try
            {
                notification = new NSUserNotification();
            }
            catch
            {
                this.LogWarning("Notifications not supported.");
                return Task.FromResult<object>(null);
            }

            notification.Title = title;
            notification.InformativeText = text;
            notification.DeliveryDate = (NSDate)DateTime.Now;
            notification.SoundName = NSUserNotification.NSUserNotificationDefaultSoundName;

            NSUserNotificationCenter notificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;

            notificationCenter.DidActivateNotification += (s, e) =>
            {
                controller.ShowMainWindow();
            };

            notificationCenter.ShouldPresentNotification = (c, n) => true;
            notificationCenter.ScheduleNotification(notification);

            return Task.FromResult<object>(null);
        }

        void OpenAppEventHandler(object sender, EventArgs e)
        {
            OpenApplicationWindow();
        }

        void OpenRalmetraEventHandler(object sender, EventArgs e)
        {
            if (_countryService.IsCountryChosen())
            {
                controller.ShowMainWindow();
            }
            else
            {
                controller.ShowStartWindow();
            }
        }

        void AboutEventHandler(object sender, EventArgs e)
        {
            controller.ShowAboutWindow();
        }

        void UpdateEventHandler(object sender, EventArgs e)
        {
            updater.CheckForUpdates(this);
        }

        void SettingsEventHandler(object sender, EventArgs e)
        {
            controller.ShowSettingsWindow();
        }

        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            this.LogTrace(nameof(ApplicationShouldHandleReopen));

            if(hasVisibleWindows == false)
            {
                controller.ShowMainWindow();
            }

            return true;  
        }

        void SetAutoStart(bool isAutoStart)
        {
            this.LogTrace($"{nameof(SetAutoStart)} {nameof(isAutoStart)}={isAutoStart}");

            try
            {
                AutoStartHandler autoStartHandler = new AutoStartHandler();
                autoStartHandler.SetAutostart(isAutoStart);
            }
            catch (Exception e)
            {
                this.LogError(nameof(SetAutoStart), e);
            }
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        internal string GetUserName()
        {
            return db.GetUserLoginOrAnonymous();
        }
    }

    public class MacSecurity : AbstractAesSecurity
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern IntPtr IOServiceMatching(string s);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        static extern int IOObjectRelease(uint o);

        protected override byte[] GetIdeSerialInternal()
        {
            return null;
        }

        protected override byte[] GetOsSerialInternal()
        {
            string sReturn = string.Empty;
            uint platformExpert = IOServiceGetMatchingService(0, IOServiceMatching("IOPlatformExpertDevice"));

            if (platformExpert != 0)
            {
                NSString key = (NSString) "IOPlatformSerialNumber";
                IntPtr SerialNumber = IORegistryEntryCreateCFProperty(platformExpert, key.Handle, IntPtr.Zero, 0);
                if(SerialNumber != IntPtr.Zero)
                {
                    sReturn = (string)(new NSStringCustom(SerialNumber));
                    IOObjectRelease(platformExpert);
                    return System.Text.Encoding.ASCII.GetBytes(sReturn);
                }
                else
                {
                    IOObjectRelease(platformExpert);
                    return null;
                }
            }
            else
                return null;
        }

        protected override byte[] GetVolumeSerialInternal()
        {
            return null;
        }
    }

    public class NSStringCustom : NSString
    {
        public NSStringCustom(IntPtr ptr) : base(ptr)
        {
        }
    }

    public class AutoStartHandler
    {
        public void SetAutostart(bool isOn)
        {
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            var location = entryAssembly.Location;
            var name = entryAssembly.GetName();
            var monoBundleIndex = location.IndexOf("/Contents/MonoBundle/", StringComparison.InvariantCulture);

            location = location.Substring(0, monoBundleIndex);
            if (isOn)
            {
                EnableAutostart(location);
            }
            else
            {
                DisableAutostart("Ralmetra dla Kindle");
                DisableAutostart(name.Name);
            }
        }

        void EnableAutostart(string appPath)
        {
            string args = $"-e 'tell application \"System Events\" to make login item at end with properties {{path:\"{EscapeScriptValue(appPath)}\", hidden:false}}'";

            ExecuteScript(args);
        }

        void DisableAutostart(string appName)
        {
            string args = $"-e 'tell application \"System Events\" to delete login item \"{EscapeScriptValue(appName)}\"'";
            ExecuteScript(args);
        }

        static string EscapeScriptValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("'", "'\\''");
        }

        void ExecuteScript(string args)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "/usr/bin/osascript",
                Arguments = args,
                CreateNoWindow = false,
                UseShellExecute = false,
                ErrorDialog = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            }).WaitForExit();
        }
    }
}
