/*
 * Tests ShelfFiltersViewModel, which is built from a DryIoc container. In that container
 * IShelfFilterModel resolves to three mocks in turn (read, unread, only-downloaded), and the realm
 * factory is made from a test realm and the settings mocks. Each test sets ActiveShelfFilters and
 * ActiveShelfSortOrder on the account settings mock. It then checks what the view model writes
 * into the filter mocks and which sort order items are selected, both right after construction and
 * after a property-change notification. The close command is checked through the EventsHub stream.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Realms;
using Ralmetra.Shelf.Filters;

namespace Ralmetra.Tests.Shelf.Filters;

[TestFixture]
public class ShelfFiltersViewModelTests
{
    private DryIocAdapter _container = null!;
    private Mock<IRealmFactory> _realmFactory = null!;
    private Mock<ISettingsRepository> _settingsRepository = null!;
    private Mock<IAccountSettings> _accountSettings = null!;

    private Mock<IShelfFilterModel> _readFilterModel = null!;
    private Mock<IShelfFilterModel> _unreadFilterModel = null!;
    private Mock<IShelfFilterModel> _onlyDownloadedFilterModel = null!;
    private Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;
    /// <summary>
    /// This instance is shared by all tests; SetUp calls Init with isEnabled true before each one.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    private void ConfigureContainer()
    {
        // The counter belongs to this closure, so each new container made in SetUp starts again at
        // zero. The mocks line up only if the view model resolves its filter models in the order
        // read, unread, only-downloaded. Every resolution after the second returns the
        // only-downloaded mock.
        var shelfFiltersResolvingCount = 0;
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterConstant(_realmFactory.Object);
        _container.RegisterType<IShelfFilterModel>(() =>
        {
            shelfFiltersResolvingCount++;
            return shelfFiltersResolvingCount switch
            {
                1 => _readFilterModel.Object,
                2 => _unreadFilterModel.Object,
                _ => _onlyDownloadedFilterModel.Object
            };
        });
    }

    [SetUp]
    public void SetUp()
    {
        _schedule.Init(isEnabled: true);
        _fakeRealmConfig = new FakeRealmConfig();
        _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
        _accountSettings = new Mock<IAccountSettings>();
        _settingsRepository = new Mock<ISettingsRepository>();
        _realmFactory = _realm.FactoryWithSettings(_settingsRepository, _accountSettings);
        _readFilterModel = new Mock<IShelfFilterModel>();
        _unreadFilterModel = new Mock<IShelfFilterModel>();
        _onlyDownloadedFilterModel = new Mock<IShelfFilterModel>();
        _container = new DryIocAdapter();
        ConfigureContainer();
        // Gives resolved components a writer taken from the same account settings mock that the
        // tests configure.
        _container.RegisterConstant(_accountSettings.Writer().Object);
    }

    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void Creation_ThrowsANE_ContainerIsNull()
    {
        // Assert
        Assert.Throws<ArgumentNullException>(() => new ShelfFiltersViewModel(null!));
    }

    /// <summary>
    /// The columns are kind, read IsActive, read CanBeChanged, unread IsActive, unread
    /// CanBeChanged. When exactly one of Read and Unread is active, that filter is locked. For Read
    /// | OnlyDownloaded, read is active but cannot change, and unread is inactive but can. With
    /// neither set (OnlyDownloaded alone), both are inactive and changeable.
    /// </summary>
    [TestCase(ShelfFilterKind.Read | ShelfFilterKind.Unread | ShelfFilterKind.OnlyDownloaded, true, true, true, true)]
    [TestCase(ShelfFilterKind.Read | ShelfFilterKind.OnlyDownloaded, true, false, false, true)]
    [TestCase(ShelfFilterKind.Unread | ShelfFilterKind.OnlyDownloaded, false, true, true, false)]
    [TestCase(ShelfFilterKind.Read, true, false, false, true)]
    [TestCase(ShelfFilterKind.Unread, false, true, true, false)]
    [TestCase(ShelfFilterKind.OnlyDownloaded, false, true, false, true)]
    public void Creation_SetupsInitialValues_FiltersAreActive(ShelfFilterKind kind, bool readIsActive,
        bool readCanBeChanged, bool unreadIsActive, bool unreadCanBeChanged)
    {
        // Arrange
        _ = _accountSettings.SetupGet(x => x.ActiveShelfFilters)
            .Returns(kind);
        // It.IsAny here just yields default(ShelfSortOrder), since sort order is not what this
        // test checks.
        _ = _accountSettings.SetupGet(x => x.ActiveShelfSortOrder)
            .Returns(It.IsAny<ShelfSortOrder>());

        // Act
        using var sut = CreateSut();

        // Assert
        _readFilterModel.VerifySet(model => model.IsActive = readIsActive);
        _readFilterModel.VerifySet(model => model.CanBeChanged = readCanBeChanged);
        _unreadFilterModel.VerifySet(model => model.IsActive = unreadIsActive);
        _unreadFilterModel.VerifySet(model => model.CanBeChanged = unreadCanBeChanged);
        // In every row the only-downloaded filter stays changeable, and its IsActive simply
        // mirrors the OnlyDownloaded flag in the kind.
        _onlyDownloadedFilterModel.VerifySet(model => model.CanBeChanged = true);
        _onlyDownloadedFilterModel.VerifySet(model => model.IsActive =
            kind.HasFlag(ShelfFilterKind.OnlyDownloaded));
    }

    /// <summary>
    /// Sets up the setters on all three mocks before construction, because the view model writes
    /// these properties while it is being built.
    /// </summary>
    private ShelfFiltersViewModel CreateSut()
    {
        _readFilterModel.SetupSet(model => model.IsActive = It.IsAny<bool>());
        _readFilterModel.SetupSet(model => model.CanBeChanged = It.IsAny<bool>());
        _unreadFilterModel.SetupSet(model => model.IsActive = It.IsAny<bool>());
        _unreadFilterModel.SetupSet(model => model.CanBeChanged = It.IsAny<bool>());
        _onlyDownloadedFilterModel.SetupSet(model => model.IsActive = It.IsAny<bool>());
        _onlyDownloadedFilterModel.SetupSet(model => model.CanBeChanged = It.IsAny<bool>());

        return new ShelfFiltersViewModel(_container);
    }

    /// <summary>
    /// Runs for five sort orders. For each one, exactly the matching item must report IsSelected,
    /// and every other item must not.
    /// </summary>
    [TestCase(ShelfSortOrder.OldestFirst)]
    [TestCase(ShelfSortOrder.ByDownloadDate)]
    [TestCase(ShelfSortOrder.ByPurchaseDate)]
    [TestCase(ShelfSortOrder.ByAuthor)]
    [TestCase(ShelfSortOrder.ByTitle)]
    public void Creation_SetupsInitialValuesForSortOrder(ShelfSortOrder sortOrder)
    {
        // Arrange
        _ = _accountSettings.SetupGet(x => x.ActiveShelfFilters)
            .Returns(It.IsAny<ShelfFilterKind>());
        _ = _accountSettings.SetupGet(x => x.ActiveShelfSortOrder)
            .Returns(sortOrder);

        // Act
        using var sut = CreateSut();

        // Assert
        foreach (var sortOrderItem in sut.SortOrderItems.ToList())
        {
            if (sortOrderItem.Item == sortOrder)
            {
                Assert.IsTrue(sortOrderItem.IsSelected);
            }
            else
            {
                Assert.IsFalse(sortOrderItem.IsSelected);
            }
        }
    }

    /// <summary>
    /// Starting from Read | Unread leaves both filters changeable. So read CanBeChanged false and
    /// unread IsActive false can only come from reacting to the notification that only Read is
    /// active. Read IsActive true would already hold from construction.
    /// </summary>
    [Test]
    public void Creation_ObservesChangesOfActiveShelfFilters()
    {
        // Arrange
        _ = _accountSettings.Setup(x => x.ActiveShelfFilters)
            .Returns(ShelfFilterKind.Read | ShelfFilterKind.Unread);
        _ = _accountSettings.Setup(x => x.ActiveShelfSortOrder)
            .Returns(ShelfSortOrder.ByDownloadDate);
        using var sut = CreateSut();

        // Act
        _accountSettings.NotifyPropertyChanged(
            m => m.ActiveShelfFilters, ShelfFilterKind.Read);

        // Assert
        _readFilterModel.VerifySet(model => model.IsActive = true);
        _readFilterModel.VerifySet(model => model.CanBeChanged = false);
        _unreadFilterModel.VerifySet(model => model.IsActive = false);
        _unreadFilterModel.VerifySet(model => model.CanBeChanged = true);
    }

    [Test]
    public void Creation_ObservesChangesOfActiveSortOrder()
    {
        // Arrange
        _ = _accountSettings.Setup(x => x.ActiveShelfFilters)
            .Returns(ShelfFilterKind.Read | ShelfFilterKind.Unread);
        // ByDownloadDate is selected at construction; after the notification, only OldestFirst may
        // be selected.
        _ = _accountSettings.Setup(x => x.ActiveShelfSortOrder)
            .Returns(ShelfSortOrder.ByDownloadDate);
        using var sut = CreateSut();

        // Act
        _accountSettings.NotifyPropertyChanged(
            m => m.ActiveShelfSortOrder, ShelfSortOrder.OldestFirst);

        // Assert
        foreach (var sortOrderItem in sut.SortOrderItems.ToList())
        {
            if (sortOrderItem.Item == ShelfSortOrder.OldestFirst)
            {
                Assert.IsTrue(sortOrderItem.IsSelected);
            }
            else
            {
                Assert.IsFalse(sortOrderItem.IsSelected);
            }
        }
    }

    [Test]
    public void CloseCommand_PublishesShelfFilterCloseRequest_WhenExecuted()
    {
        // Arrange
        _ = _accountSettings.Setup(x => x.ActiveShelfFilters)
            .Returns(It.IsAny<ShelfFilterKind>());
        _ = _accountSettings.SetupGet(x => x.ActiveShelfSortOrder)
            .Returns(It.IsAny<ShelfSortOrder>());
        var result = false;
        // The subscription is made before the view model exists and takes one event. result is
        // checked right after Execute with no waiting, so the request must be published
        // synchronously during Execute.
        using var subscription = EventsHub.EventsStream<ShelfFilterCloseRequested>()
            .Take(1)
            .Subscribe(_ => result = true);

        using var sut = CreateSut();

        // Act
        sut.CloseCommand.Execute(null);

        // Assert
        Assert.IsTrue(result);
    }
}
