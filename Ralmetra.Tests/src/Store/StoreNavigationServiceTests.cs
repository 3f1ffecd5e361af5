/*
 * Tests that when the store view cannot be opened, both StoreNavigationService entry points return
 * false and show a message through the dialog service. A nested subclass makes CanOpenStoreView
 * return a fixed flag, so each test chooses the outcome. Fresh strict mocks are built before every
 * test, so any call that has not been set up fails the test.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Navigation;
using Ralmetra.Store;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Store;

[TestFixture]
public class StoreNavigationServiceTests
{
    private Mock<IAppNavigationService> _navigationService = null!;
    private Mock<IDialogService> _dialogService = null!;
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    public StoreNavigationServiceTests()
    {
        // This runs in the constructor, so it happens once per fixture instance rather than before
        // each test.
        _schedule.Init(true);
    }

    [SetUp]
    public void Setup()
    {
        // Strict mocks throw on any method call without a setup. The navigation mock gets no
        // method setups, so these tests also fail if the service tries to navigate.
        _navigationService = new Mock<IAppNavigationService>(MockBehavior.Strict).SetupAllProperties();
        _dialogService = new Mock<IDialogService>(MockBehavior.Strict).SetupAllProperties();
    }

    [Test]
    public void TryOpenStoreView_ViewCantBeOpen_ReturnsFalse()
    {
        // The strict dialog mock needs this setup or ShowMessage would throw. The tests never
        // inspect the single value the observable emits.
        _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(It.IsAny<DialogResult>()));

        Assert.IsFalse(CreateSut(false).TryOpenStoreView("MainMenuView"));
    }

    [Test]
    public void TryOpenStoreView_ViewCantBeOpen_MessageIsShown()
    {
        _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(It.IsAny<DialogResult>()));

        CreateSut(false).TryOpenStoreView("MainMenuView");

        // Verify without a Times argument passes if ShowMessage was called at least once.
        _dialogService.Verify(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()));
    }

    [Test]
    public void TryOpenStoreViewInRestoreMode_ViewCantBeOpen_ReturnsFalse()
    {
        _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(It.IsAny<DialogResult>()));

        Assert.IsFalse(CreateSut(false).TryOpenStoreViewInRestoreMode("MainMenuView"));
    }

    [Test]
    public void TryOpenStoreViewInRestoreMode_ViewCantBeOpen_MessageIsShown()
    {
        _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Return(It.IsAny<DialogResult>()));

        CreateSut(false).TryOpenStoreViewInRestoreMode("MainMenuView");

        _dialogService.Verify(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()));
    }

    /// <summary>
    /// The flag becomes the return value of CanOpenStoreView. Every test here passes false.
    /// </summary>
    private FakeStoreNavigationService CreateSut(bool viewCanBeOpened)
    {
        return new FakeStoreNavigationService(viewCanBeOpened, _navigationService.Object, _dialogService.Object);
    }

    private class FakeStoreNavigationService : StoreNavigationService
    {
        private readonly bool _canOpenStore;

        public FakeStoreNavigationService(bool canOpenStore, IAppNavigationService navigationService, IDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _canOpenStore = canOpenStore;
        }

        /// <summary>
        /// This replaces the base class's check so the result depends only on the flag passed to
        /// the constructor.
        /// </summary>
        protected override bool CanOpenStoreView()
        {
            return _canOpenStore;
        }
    }
}
