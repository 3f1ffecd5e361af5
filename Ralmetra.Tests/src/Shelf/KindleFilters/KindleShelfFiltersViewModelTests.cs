/*
 * Tests for KindleShelfFiltersViewModel. They check that the four filter models it resolves from
 * the container get IsActive and CanBeChanged from the account setting ActiveKindleShelfFilters,
 * that later changes of that setting are re-applied, and that CloseCommand publishes
 * KindleShelfFilterCloseRequested. SetUp creates a fresh realm from FakeRealmConfig and a realm
 * factory wired to mocked settings. It also creates a DryIoc container whose filter registration
 * hands out the four mocks in a fixed order. Tests build the view model through CreateSut, and
 * TearDown disposes what SetUp created.
 */
using System.Reactive.Linq;

using Ralmetra.Core.TestUtils;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Shelf.KindleFilters;

using Moq;

using NUnit.Framework;

using Realms;

// ReSharper disable ExpressionIsAlwaysNull
namespace Ralmetra.Tests.Shelf.KindleFilters;

[TestFixture]
public class KindleShelfFiltersViewModelTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    private IContainer _container = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    private Mock<ISettingsRepository> _settingsRepository = null!;
    private Mock<IAccountSettings>    _accountSettings    = null!;

    private Mock<IKindleShelfFilterModel> _newFilter               = null!;
    private Mock<IKindleShelfFilterModel> _removedFromDeviceFilter = null!;
    private Mock<IKindleShelfFilterModel> _loadedOnDeviceFilter    = null!;
    private Mock<IKindleShelfFilterModel> _inPreparingFilter       = null!;

    private Realm            _realm          = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    private void ConfigureContainer()
    {
        _container = new DryIocAdapter();
        // Standard application registrations are applied first, and the realm factory and filter
        // registrations below are added on top of them.
        IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_realmFactory.Object);
        // The factory lambda captures this counter and advances it on every resolve. The first
        // four resolutions yield the New, RemovedFromDevice, LoadedOnDevice and InPreparing mocks
        // in that order, and a fifth throws. The tests depend on the view model resolving filters
        // in exactly this order. The counter only starts over when SetUp calls ConfigureContainer
        // again.
        var filterResolveCounter = 0;
        _container.RegisterType(() =>
        {
            return ++filterResolveCounter switch
            {
                1 => _newFilter.Object,
                2 => _removedFromDeviceFilter.Object,
                3 => _loadedOnDeviceFilter.Object,
                4 => _inPreparingFilter.Object,
                _ => throw new InvalidOperationException("No more filters* to resolve")
            };
        });
    }

    [SetUp]
    public void SetUp()
    {
        // The scheduler is enabled before any view model subscribes to settings changes.
        _schedule.Init(isEnabled: true);
        _fakeRealmConfig = new FakeRealmConfig();
        _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
        _accountSettings = new Mock<IAccountSettings>();
        _settingsRepository = new Mock<ISettingsRepository>();
        _realmFactory = _realm.FactoryWithSettings(_settingsRepository, _accountSettings);
        _newFilter = new Mock<IKindleShelfFilterModel>();
        _removedFromDeviceFilter = new Mock<IKindleShelfFilterModel>();
        _loadedOnDeviceFilter = new Mock<IKindleShelfFilterModel>();
        _inPreparingFilter = new Mock<IKindleShelfFilterModel>();
        // This must run after the mocks exist. RegisterConstant captures _realmFactory.Object
        // immediately, while the filter lambda reads the filter fields at resolve time.
        ConfigureContainer();
    }

    [TearDown]
    public void TearDown()
    {
        // Disposal runs in reverse order of creation: the container first, then the realm, then
        // the config the realm was opened with.
        _container.Dispose();
        _realm          .Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void Ctor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => new KindleShelfFiltersViewModel(null!));
    }

    [Test]
    public void CloseCommand_WhenExecuted_PublishesKindleShelfFilterCloseRequested()
    {
        // Outside a matcher expression, It.IsAny returns the enum's default value. This test only
        // needs the getter to answer.
        _accountSettings.SetupGet(x => x.ActiveKindleShelfFilters).Returns(It.IsAny<KindleShelfFilterKind>());
        var result = false;
        // The subscription is made before the view model exists and takes only the first event.
        // The flag becomes true only if Execute publishes synchronously.
        using (EventsHub.EventsStream<KindleShelfFilterCloseRequested>().Take(1).Subscribe(_ => result = true))
        using (var sut = CreateSut())
        {
            sut.CloseCommand.Execute(null);
            Assert.IsTrue(result);
        }
    }

    /// <summary>
    /// For each case, every mock's IsActive must equal whether its flag is present. Because mocks
    /// are paired with flags by resolve order, a different order would show up here as a mismatch.
    /// </summary>
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice | KindleShelfFilterKind.LoadedOnDevice | KindleShelfFilterKind.InPreparing)]
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice | KindleShelfFilterKind.LoadedOnDevice)]
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice)]
    [TestCase(KindleShelfFilterKind.New)]
    [TestCase(KindleShelfFilterKind.RemovedFromDevice)]
    public void Ctor_SetsFiltersIsActiveInitialValues(KindleShelfFilterKind kind)
    {
        _accountSettings.SetupGet(x => x.ActiveKindleShelfFilters)
            .Returns(kind);
        using (CreateSut())
        {
            Assert.Multiple(() =>
            {
                _newFilter              .VerifySet(x => x.IsActive = kind.HasFlag(KindleShelfFilterKind.New));
                _removedFromDeviceFilter.VerifySet(x => x.IsActive = kind.HasFlag(KindleShelfFilterKind.RemovedFromDevice));
                _loadedOnDeviceFilter   .VerifySet(x => x.IsActive = kind.HasFlag(KindleShelfFilterKind.LoadedOnDevice));
                _inPreparingFilter      .VerifySet(x => x.IsActive = kind.HasFlag(KindleShelfFilterKind.InPreparing));
            });
        }
    }

    /// <summary>
    /// The expected values encode a locking rule. When exactly one of New and RemovedFromDevice is
    /// set, that filter is locked: kind = New gives New false and RemovedFromDevice true. When both
    /// are set, both stay changeable. LoadedOnDevice and InPreparing are expected to be changeable
    /// in every case.
    /// </summary>
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice | KindleShelfFilterKind.LoadedOnDevice | KindleShelfFilterKind.InPreparing, true, true)]
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice | KindleShelfFilterKind.LoadedOnDevice, true, true)]
    [TestCase(KindleShelfFilterKind.New | KindleShelfFilterKind.RemovedFromDevice, true, true)]
    [TestCase(KindleShelfFilterKind.New,                       false, true)]
    [TestCase(KindleShelfFilterKind.RemovedFromDevice,         true,  false)]
    public void Ctor_SetsFiltersCanBeChangedInitialValues
    (
        KindleShelfFilterKind kind,
        bool newCanBeChanged,
        bool removedFromDeviceCanBeChanged
    )
    {
        _accountSettings.SetupGet(x => x.ActiveKindleShelfFilters)
            .Returns(kind);
        using (CreateSut())
        {
            Assert.Multiple(() =>
            {
                _newFilter              .VerifySet(x => x.CanBeChanged = newCanBeChanged);
                _removedFromDeviceFilter.VerifySet(x => x.CanBeChanged = removedFromDeviceCanBeChanged);
                _loadedOnDeviceFilter   .VerifySet(x => x.CanBeChanged = true);
                _inPreparingFilter      .VerifySet(x => x.CanBeChanged = true);
            });
        }
    }

    [Test]
    public void Ctor_WhenActiveKindleShelfFiltersChanged_UpdatesFilters()
    {
        _accountSettings.SetupGet(x => x.ActiveKindleShelfFilters)
            .Returns(KindleShelfFilterKind.New | KindleShelfFilterKind.InPreparing);

        using (CreateSut())
        {
            // This simulates the setting moving from New | InPreparing to New alone. After the
            // rules are re-applied, New is active and locked because it is the only one of the
            // pair, while InPreparing turns inactive and stays changeable.
            _accountSettings.NotifyPropertyChanged(m => m.ActiveKindleShelfFilters, KindleShelfFilterKind.New);
            Assert.Multiple(() =>
            {
                _newFilter.VerifySet(x => x.IsActive = true);
                _newFilter.VerifySet(x => x.CanBeChanged = false);
                _inPreparingFilter.VerifySet(x => x.IsActive = false);
                _inPreparingFilter.VerifySet(x => x.CanBeChanged = true);
            });
        }
    }

    private KindleShelfFiltersViewModel CreateSut()
    {
        // Setters for both properties are set up on all four mocks before construction, so the
        // constructor's assignments are in place for the VerifySet checks.
        _newFilter.SetupSet(x => x.IsActive = It.IsAny<bool>());
        _newFilter.SetupSet(x => x.CanBeChanged = It.IsAny<bool>());
        _removedFromDeviceFilter.SetupSet(x => x.IsActive = It.IsAny<bool>());
        _removedFromDeviceFilter.SetupSet(x => x.CanBeChanged = It.IsAny<bool>());
        _loadedOnDeviceFilter.SetupSet(x => x.IsActive = It.IsAny<bool>());
        _loadedOnDeviceFilter.SetupSet(x => x.CanBeChanged = It.IsAny<bool>());
        _inPreparingFilter.SetupSet(x => x.IsActive = It.IsAny<bool>());
        _inPreparingFilter.SetupSet(x => x.CanBeChanged = It.IsAny<bool>());

        // The constructor takes only the container. The filter mocks reach it through the counted
        // registration above.
        return new KindleShelfFiltersViewModel(_container);
    }
}
