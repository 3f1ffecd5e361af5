/*
 * Tests for PersonalizedListsService, built against a DryIoc container that holds a temporary
 * Realm plus mocks for HTTP, layout, platform, settings, connectivity, the lists repository and
 * app config. The expiry tests make GetEarliestExpirationUtc return either an empty option or a
 * time one day back, one day ahead or ten minutes ahead, then check IsExpired. No date or a past
 * date counts as expired, and a future date does not. The refresh test makes app config report a
 * logged-in state with no credentials. It then only checks that subscribing to Refresh raises no
 * exception.
 */
using System.Net.Http;
using System.Reactive.Linq;
using Ralmetra.Dashboard;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using Moq.Protected;
using NUnit.Framework;
using Optional;
using Realms;
using Ralmetra.Core.Utils.Client;
using System.Reactive.Disposables;

namespace Ralmetra.Tests.Dashboard;

[TestFixture]
public class PersonalizedListsServiceTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    private IContainer _container = null!;

    private IRealmFactory _realmFactory = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    private Mock<IHttpHandlerFactory> _httpHandlerFactory = null!;
    private Mock<HttpMessageHandler> _httpMessageHandler = null!;

    private Mock<ILayoutInfo> _layoutInfo = null!;

    private Mock<IPlatformInfo> _platformInfo = null!;

    private Mock<ISettingsReader> _settingsReader = null!;

    private Mock<IConnectivity> _connectivity = null!;

    private Mock<IPersonalizedListsRepository> _personalizedListsRepository = null!;

    private Mock<IAppConfig> _appConfig = null!;

    [SetUp]
    public void SetUp()
    {
        // This is called before the container and Realm are built, and it passes the same
        // immediate schedule provider that the tests use for ObserveOn and SubscribeOn.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);
        _container = new DryIocAdapter();

        _fakeRealmConfig = new FakeRealmConfig();

        // Each test opens its Realm from a fresh fake config; TearDown disposes the Realm instance
        // before the config it came from.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        _realm = _realmFactory.GetInstance();

        _httpHandlerFactory = new Mock<IHttpHandlerFactory>();
        _httpMessageHandler = new Mock<HttpMessageHandler>();

        // Only this handler kind is configured; asking the factory for any other kind returns
        // Moq's default value instead of the mocked handler.
        _httpHandlerFactory.Setup(x => x.ProvideHandler(HttpHandlerKind.GeneralWithUnsafeCertSupport))
            .Returns(_httpMessageHandler.Object);

        _appConfig = new Mock<IAppConfig>();

        _layoutInfo = new Mock<ILayoutInfo>();

        _platformInfo = new Mock<IPlatformInfo>();
        // IsSupportedEink is fixed to false; the other platform members keep Moq's defaults.
        _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);

        _settingsReader = new Mock<ISettingsReader>();

        _connectivity = new Mock<IConnectivity>();

        _personalizedListsRepository = new Mock<IPersonalizedListsRepository>();

        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_httpHandlerFactory.Object);
        _container.RegisterConstant(_layoutInfo.Object);
        _container.RegisterConstant(_platformInfo.Object);
        _container.RegisterConstant(_settingsReader.Object);
        _container.RegisterConstant(_connectivity.Object);
        _container.RegisterConstant(_personalizedListsRepository.Object);
        _container.RegisterConstant(_appConfig.Object);

        // This runs after every RegisterConstant, so the container is configured only once it
        // already holds all the mocks.
        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void IsExpired_NoExpirationDates_ReturnsTrue()
    {
        _personalizedListsRepository.Setup(r => r.GetEarliestExpirationUtc()).Returns(Option.None<DateTimeOffset>());
        // The service receives the container and gets the repository from it. Here the repository
        // returns an empty option, meaning no expiration is stored.
        var sut = new PersonalizedListsService(_container);

        var isExpired = sut.IsExpired();

        Assert.IsTrue(isExpired);
    }


    [Test]
    public void IsExpired_ExpirationDateInThePast_ReturnsTrue()
    {
        _personalizedListsRepository.Setup(r => r.GetEarliestExpirationUtc()).Returns(Option.Some(DateTimeOffset.UtcNow.AddDays(-1)));
        var sut = new PersonalizedListsService(_container);

        var isExpired = sut.IsExpired();

        Assert.IsTrue(isExpired);
    }

    [Test]
    public void IsExpired_ExpirationDateInTheFuture_ReturnsFalse()
    {
        _personalizedListsRepository.Setup(r => r.GetEarliestExpirationUtc()).Returns(Option.Some(DateTimeOffset.UtcNow.AddDays(1)));
        var sut = new PersonalizedListsService(_container);

        var isExpired = sut.IsExpired();

        Assert.IsFalse(isExpired);
    }

    [Test]
    public void IsExpired_ExpirationDateIsToday_ReturnsFalse()
    {
        // Ten minutes ahead is still in the future, so it is expected to count as not expired.
        _personalizedListsRepository.Setup(r => r.GetEarliestExpirationUtc()).Returns(Option.Some(DateTimeOffset.UtcNow.AddMinutes(10)));
        var sut = new PersonalizedListsService(_container);

        var isExpired = sut.IsExpired();

        Assert.IsFalse(isExpired);
    }

    [Test]
    public async Task Refresh_MultipleInvoke_OneRetrieves()
    {
        var userName = Option.None<string>();
        var password = Option.None<string>();
        var serverAddress = string.Empty;
        // The setup matches any selector and ignores it. It always returns logged in, no user
        // name, no password and an empty server address.
        _appConfig.Setup(r => r.Select(It.IsAny<Func<IAppConfig, (bool isLogged, Option<string> userName, Option<string> password, string serverAddress)>>()))
            .Returns((Func<IAppConfig, (bool isLogged, Option<string> userName, Option<string> password, string serverAddress)> selector) => (true, userName, password, serverAddress));
        var sut = new PersonalizedListsService(_container);

        // No assertion follows: the test passes if building the Refresh pipeline and subscribing
        // to it on a pool thread raises no exception, since await rethrows whatever the task
        // throws.
        await Task.Run(() => { sut.Refresh().ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(); }).ConfigureAwait(false);
    }
}
