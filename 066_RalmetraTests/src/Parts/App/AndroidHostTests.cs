using AndroidHost;
using Microsoft.Maui.Dispatching;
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

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("android-host").FullName;
        _server = new BookServer(LocalHttpServer.FreePort(), _folder, "jan", "secret");
        _server.Start();
        Environment.SetEnvironmentVariable(AppConstants.ServerSetting, $"http://{_server.Address}/");
        _dispatcher = DispatcherProvider.Current;
        _host = new Host(typeof(Ralmetra.Droid.MainActivity).Assembly, Path.Combine(_folder, "data"));
    }

    [TearDown]
    public void TearDown()
    {
        _host.Looper.Quit();
        SynchronizationContext.SetSynchronizationContext(null);
        DispatcherProvider.SetCurrent(_dispatcher);
        AppStartTests.Stop(_server, _folder);
    }

    [Test]
    public void MainActivity_ShowsTheWelcomeScreen()
    {
        _host.Start(AndroidRuntime.MainIntent());
        _host.Looper.RunPending(TimeSpan.FromSeconds(1));

        Assert.IsInstanceOf<WelcomeView>(_host.Screen.CurrentPage);
    }

    [Test]
    public void ViewIntentWithAnEpub_IsImportedAndStored()
    {
        var epub = ReaderTests.WriteEpub(_folder, ("One", "First chapter."), ("Two", "Second chapter."));

        _host.Start(AndroidRuntime.ViewIntent(epub));
        _host.Looper.RunPending(TimeSpan.FromSeconds(2));

        var stored = IoCContainer.Instance.Resolve<IRealmFactory>()
            .UseRepository<IPublicationRepository, int>(r => r.GetAllShelvePublications().Count());
        Assert.AreEqual(1, stored);
    }
}
