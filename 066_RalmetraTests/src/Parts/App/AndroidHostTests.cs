using AndroidHost;
using Microsoft.Maui.Dispatching;
using System.Globalization;
using System.Threading;
using System.Reactive.Linq;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using Ralmetra.Views;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The Android head as Android starts it: the host stand-in creates RalmetraApplication and the
/// launcher's SplashActivity, which hands on to MainActivity (016), with a data folder, and runs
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
    /// <summary>
    /// The sync of the books' meta that closing a reader queues (sent after SyncRequestService's 10 s quiet):
    /// "queued" until it is sent, then its request id until its result comes, else null. Sent once the
    /// account is signed out, it fails and its password dialog covers a later test's screen.
    /// </summary>
    private volatile object _readersMetaSync;
    private IDisposable _metaSyncs;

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
        _metaSyncs = new System.Reactive.Disposables.CompositeDisposable(
            SyncRequestService.Instance.SyncRequestedStream.Where(r => r.SyncType == SyncType.PublicationsMeta).Subscribe(r => _readersMetaSync = r.RequestId),
            IoCContainer.Instance.Resolve<Mobile.Sync.ISyncManager>().SyncResultStream
                .Where(r => Equals(r.Match(id => id, e => e.RequestId), _readersMetaSync)).Subscribe(_ => _readersMetaSync = null));
    }

    [OneTimeTearDown]
    public void StopTheApp()
    {
        _metaSyncs?.Dispose();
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
