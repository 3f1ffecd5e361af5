using AndroidHost;
using Microsoft.Maui.Dispatching;
using System.Globalization;
using System.Threading;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Views;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The Android head as Android starts it: the host stand-in creates RalmetraApplication and the
/// launcher's SplashActivity, which hands on to MainActivity (Ralmetra.Droid), with a data folder, and runs
/// their lifecycle; the server is the book service stand-in reached through the app's
/// server-address setting. One start for the fixture: like Android's process, the head registers
/// its services once.
/// </summary>
[NonParallelizable]
public partial class AndroidHostTests
{
    private string _folder;
    private BookServer _server;
    private Host _host;
    private IDispatcherProvider _dispatcher;
    private CultureInfo _culture;
    private readonly List<Exception> _failures = new();

    [OneTimeSetUp]
    public void StartTheApp()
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

        _host.Start(AndroidRuntime.MainIntent());
        _host.Looper.RunPending(TimeSpan.FromSeconds(1));
    }

    [OneTimeTearDown]
    public void StopTheApp()
    {
        CultureInfo.CurrentCulture = _culture;
        _host.Runtime.Destroy();
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(200));
        _host.Looper.Quit();
        SynchronizationContext.SetSynchronizationContext(null);
        DispatcherProvider.SetCurrent(_dispatcher);
        AppStartTests.Stop(_server, _folder);
    }

    [TearDown]
    public void NothingFailedOnTheMainThread() => CollectionAssert.IsEmpty(_failures, "the main thread's work failed");

    [Test, Order(1)]
    public void MainActivity_ShowsTheWelcomeScreen()
    {
        Assert.IsInstanceOf<WelcomeView>(_host.Screen.CurrentPage);
    }
}
