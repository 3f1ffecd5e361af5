using AndroidHost;
using Microsoft.Maui.Dispatching;
using System.Globalization;
using System.Threading;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Views;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The Android head as Android starts it: the host stand-in creates RalmetraApplication and
/// MainActivity (016) with a data folder and runs their lifecycle; the server is the book service
/// stand-in reached through the app's server-address setting.
/// </summary>
public class AndroidHostTests
{
    private string _folder;
    private BookServer _server;
    private Host _host;
    private IDispatcherProvider _dispatcher;
    private readonly List<Exception> _failures = new();
    private CultureInfo _culture;

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("android-host").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _server.Start();
        Environment.SetEnvironmentVariable(AppConstants.ServerSetting, $"http://{_server.Address}/");
        _dispatcher = DispatcherProvider.Current;
        // A new process: no container yet, so the head's platform initializer builds it.
        IoCContainer.ConfigureContainer(null);
        _host = new Host(typeof(Ralmetra.Droid.MainActivity).Assembly, Path.Combine(_folder, "data"));
        _host.Looper.Failed += _failures.Add;
        // A Polish phone: the app takes the country from the device's language.
        _culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
    }

    [TearDown]
    public void TearDown()
    {
        CultureInfo.CurrentCulture = _culture;
        _host.Looper.Quit();
        SynchronizationContext.SetSynchronizationContext(null);
        DispatcherProvider.SetCurrent(_dispatcher);
        AppStartTests.Stop(_server, _folder);
        CollectionAssert.IsEmpty(_failures, "the main thread's work failed");
    }

    /// <summary>
    /// One start per test process: like Android's process, the head registers its services once.
    /// </summary>
    [Test]
    public void MainActivity_StartedWithAnEpubToView_ShowsTheWelcomeScreen_AndStoresTheBook()
    {
        var epub = ReaderTests.WriteEpub(_folder, ("One", "First chapter."), ("Two", "Second chapter."));

        _host.Start(AndroidRuntime.ViewIntent(epub));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));

        Assert.IsInstanceOf<WelcomeView>(_host.Screen.CurrentPage);
        var stored = IoCContainer.Instance.Resolve<IRealmFactory>()
            .UseRepository<IPublicationRepository, int>(r => r.GetAllShelvePublications().Count());
        Assert.AreEqual(1, stored);
    }
}
