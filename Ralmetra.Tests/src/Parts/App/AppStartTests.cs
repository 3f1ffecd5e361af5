using System.Globalization;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Optional;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Ralmetra.ViewModels.OnBoarding;
using Ralmetra.Views;
using Realms;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The app as the Android head starts it: the real container, the app's own AppIniter over a
/// database file, the App, the initial page; the server is the book service stand-in on 127.0.0.1,
/// reached through the app's server-address setting.
/// </summary>
public class AppStartTests
{
    private static readonly string Folder = Directory.CreateTempSubdirectory("app-start").FullName;
    private static readonly MemoryPreferences Preferences = new MemoryPreferences();

    private string _folder;
    private BookServer _server;
    private Ralmetra.App _app;

    /// <summary>
    /// What the Android head registers (DroidContainerIniter, DroidPlatformModuleConfiguration):
    /// the platform's facts, where the databases are and their key, the HTTP handlers, the
    /// country of the device's language, and the app's initer over Ralmetra's AppIniter.
    /// </summary>
    internal class AndroidHead : IPlatformInitializer
    {
        public virtual void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            var key = new byte[64];
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid && p.DocumentsDir == Folder));
            container.RegisterConstant(Mock.Of<IKindlePlatformInfo>(p => p.KindleDocumentsDir == Folder));
            container.RegisterConstant<IDatabasePathProvider>(new DatabasePathProvider());
            container.RegisterConstant(Mock.Of<IKindleDatabasePathProvider>(p => p.ProvideDbPath() == Path.Combine(Folder, "kindle.realm")));
            container.RegisterConstant(Mock.Of<IKeyProvider>(k => k.GenerateNewKey() == key && k.ProvideKey(It.IsAny<bool>()) == key.Some()));
            container.RegisterConstant<IHttpHandlerFactory>(new HttpHandlers());
            container.RegisterConstant<ICountryService>(new DeviceCountryService());
            container.RegisterConstant<IAppIniter>(new DroidAppIniter());
            container.RegisterConstant(Mock.Of<IUpdateInfoService>(u => u.ProvideUpdateInfo() == Enumerable.Empty<OnBoardingScreen>()));
            container.RegisterConstant(Mock.Of<IDialogService>());
            container.RegisterConstant(Mock.Of<IScreenInfo>(s => s.ScaledSize == new Microsoft.Maui.Graphics.Size(400, 800)));
            container.RegisterConstant(Mock.Of<IAppOrientationService>(o => o.OrientationStream == Observable.Never<ViewportOrientation>()));
            container.RegisterConstant<Ralmetra.Mobile.Db.Publications.IPublicationFileService>(new Ralmetra.Mobile.Db.Publications.PublicationFileService());
            container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.Download.Cover.ICoverConverter>());
            // The e-book downloads, which the shelves' rows follow (none here).
            container.RegisterConstant(Mock.Of<IPublicationDownloadService>(s =>
                s.DownloadEventStream == Observable.Never<DownloadInfo<PublicationDownloadError, PublicationDownloadItem>>()));
            container.RegisterConstant(new Mock<Ralmetra.Core.Utils.Client.Log.ILogService>().Object);
            // The dialogs, and the Kindle detection every main screen tab asks for (no Kindle attached).
            container.RegisterConstant(Mock.Of<IRalmetraDialogService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Kindle.IKindleAvailabilityService>());
            container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Kindle.IKindleDeviceDetector>());
            // No SIM: the catalogue tab's addresses carry no operator.
            container.RegisterConstant(Mock.Of<ITelephonyManager>());
        }
    }

    /// <summary>As DroidAppIniter: the app's AppIniter with nothing of Android's added.</summary>
    private sealed class DroidAppIniter : AppIniter
    {
    }

    /// <summary>As DroidCountryService: the country of the device's language (Polish here).</summary>
    private sealed class DeviceCountryService : CountryService
    {
        protected override string IsoLanguageCode => "pl";
    }

    /// <summary>As DroidDatabasePathProvider: one database file of the installation.</summary>
    private sealed class DatabasePathProvider : IDatabasePathProvider
    {
        public string ProvideDbPath() => Path.Combine(Folder, "lgm.realm");

        public bool DatabaseExists(bool cached = false) => File.Exists(ProvideDbPath());
    }

    private sealed class HttpHandlers : HttpHandlerFactory
    {
        public override HttpMessageHandler ProvideHandler(HttpHandlerKind kind) => new HttpClientHandler();

        public override HttpMessageHandler ProvideHandler() => new HttpClientHandler();
    }

    /// <summary>Android's shared preferences, kept in memory.</summary>
    private sealed class MemoryPreferences : IPreferences
    {
        private readonly Dictionary<(string, string), object> _values = new();

        public bool ContainsKey(string key, string sharedName = null) => _values.ContainsKey((key, sharedName));

        public void Remove(string key, string sharedName = null) => _values.Remove((key, sharedName));

        public void Clear(string sharedName = null) => _values.Clear();

        public void Set<T>(string key, T value, string sharedName = null) => _values[(key, sharedName)] = value;

        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            _values.TryGetValue((key, sharedName), out var value) ? (T)value : defaultValue;
    }

    /// <summary>
    /// The parts of MAUI that Android gives: the network (connected over Wi-Fi) and the preferences.
    /// </summary>
    internal static void InstallPlatform()
    {
        Install(typeof(Microsoft.Maui.Networking.Connectivity), typeof(Microsoft.Maui.Networking.IConnectivity),
            Mock.Of<Microsoft.Maui.Networking.IConnectivity>(c => c.NetworkAccess == NetworkAccess.Internet && c.ConnectionProfiles == new[] { ConnectionProfile.WiFi }));
        Install(typeof(Microsoft.Maui.Storage.Preferences), typeof(IPreferences), Preferences);
        Preferences.Clear();
    }

    private static void Install(Type api, Type implementationType, object implementation) =>
        api.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => (m.Name == "SetCurrent" || m.Name == "SetDefault") && m.GetParameters().Single().ParameterType == implementationType)
            .Invoke(null, new[] { implementation });

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("app-start-books").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _app = Start(_server, new AndroidHead());
    }

    /// <summary>
    /// Starts the book service stand-in and the app over the given head (also for other app tests).
    /// </summary>
    internal static Ralmetra.App Start(BookServer server, AndroidHead head)
    {
        server.Start();
        Environment.SetEnvironmentVariable(AppConstants.ServerSetting, $"http://{server.Address}/");
        UiThread.Install();
        InstallPlatform();
        ImmediateScheduleProvider.Instance.Init(true);
        AccountSettings.DefaultCountry = Ralmetra.Mobile.I18n.Country.Poland;
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        var app = new Ralmetra.App(head);
        Application.Current = app;
        return app;
    }

    [TearDown]
    public void TearDown() => Stop(_server, _folder);

    internal static void Stop(BookServer server, string folder)
    {
        Realm.DeleteRealm(RealmConfig.Instance.RealmConfiguration);
        Application.Current = null;
        CultureInfo.DefaultThreadCurrentCulture = null;
        CultureInfo.DefaultThreadCurrentUICulture = null;
        Environment.SetEnvironmentVariable(AppConstants.ServerSetting, null);
        server.Dispose();
        Directory.Delete(folder, true);
    }

    private Page Shown => _app.GetWindow(_app).Page is NavigationPage nav
        ? nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage
        : null;

    [Test]
    public async Task EmptyDatabase_ShowsTheWelcomeScreen_AndAPageNamedInViewsGoesAndComesBack()
    {
        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<WelcomeView>(Shown);
        Assert.IsTrue(((IWelcomeViewModel)Shown.BindingContext).ShowOnBoarding);
        Assert.AreEqual(_server.Address, IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAppConfig config) => config.ServerAddress));
        var navigation = IoCContainer.Instance.Resolve<IAppNavigationService>();
        Assert.IsTrue((await navigation.NavigateTo(Ralmetra.Constants.Views.MainView)).HasValue);
        Assert.IsInstanceOf<MainView>(Shown);
        Assert.IsTrue((await navigation.GoBack()).HasValue);
        Assert.IsInstanceOf<WelcomeView>(Shown);
    }

    [Test]
    public void StoredUser_ShowsTheMainScreen()
    {
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("reader", "secret", 7, Domain.PLAY, Option.None<string>()));

        _app.NavigateToInitialPage();

        Assert.IsInstanceOf<MainView>(Shown);
        Assert.AreEqual(1, ((NavigationPage)_app.GetWindow(_app).Page).Navigation.NavigationStack.Count);
    }
}
