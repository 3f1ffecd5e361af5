/*
 * Tests for ForceLoginStoreViewModel. Before each test, SetUp builds a DryIoc container of Moq
 * mocks and a Realm opened from FakeRealmConfig, then installs the container as the global
 * IoCContainer. Each test sets the mock return values it needs and creates the view model inside a
 * using block. It then publishes an event on the static StoreEvents or AppLoginEvents hubs. After
 * the view model is disposed, the test checks that a dialog was requested or that
 * NavigateToDashboardRequest appeared on EventsHub. Nothing waits between publishing and
 * asserting, so the tests depend on the immediate scheduler set up in SetUp.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Events.SignIn;
using Ralmetra.Events.Store;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Navigation;
using Ralmetra.Store;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;
using System.Reactive;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Store
{
    [TestFixture]
    public class ForceLoginStoreViewModelTests
    {
        /// <summary>
        /// Shared by every test and passed to ObservableExtensions.Init in SetUp.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        /// <summary>
        /// The null-forgiving initialisers below are safe because NUnit runs SetUp before each test
        /// and assigns every field.
        /// </summary>
        private IContainer _container = null!;

        private Mock<IStoreService> _storeService = null!;
        private Mock<IUserManager> _userManager = null!;
        private Mock<IAppNavigationService> _navigationService = null!;
        private Mock<ISettingsRepository> _settingsRepository = null!;
        private Mock<IAppConfig> _appConfig = null!;
        private Mock<IRealmFactory> _realmFactory = null!;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository = null!;
        private Mock<IUnlimitedInfo> _unlimitedInfo = null!;
        private Mock<IDialogService> _dialogService = null!;
        private Mock<ITrialValidator> _trialValidator = null!;

        private Realm _realm = null!;
        private FakeRealmConfig _fakeRealmConfig = null!;

        [SetUp]
        public void SetUp()
        {
            // Re-run before every test, so each test starts with the immediate schedule provider.
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);

            _container = new DryIocAdapter();
            _storeService = new Mock<IStoreService>().SetupAllProperties();
            _storeService.Setup(x => x.StopObservation());
            _userManager = new Mock<IUserManager>().SetupAllProperties();
            _navigationService = new Mock<IAppNavigationService>().SetupAllProperties();

            _unlimitedInfo = new Mock<IUnlimitedInfo>().SetupAllProperties();
            _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>().SetupAllProperties();
            // GetCurrent always hands back this one mock, so a test can set ErrorCode or
            // GetUnlimitedAccess on _unlimitedInfo after SetUp has run.
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(_unlimitedInfo.Object);

            _appConfig = new Mock<IAppConfig>().SetupAllProperties();
            _settingsRepository = new Mock<ISettingsRepository>().SetupAllProperties();
            // AppConfig returns the _appConfig mock, so tests control IsActivated and
            // IsSignedInWithRalmetra through _appConfig.
            _settingsRepository.SetupGet(x => x.AppConfig).Returns(_appConfig.Object);

            _dialogService = new Mock<IDialogService>().SetupAllProperties();
            _trialValidator = new Mock<ITrialValidator>().SetupAllProperties();

            _realmFactory = new Mock<IRealmFactory>().SetupAllProperties();
            _fakeRealmConfig = new FakeRealmConfig();
            // A real Realm instance built from the fake configuration. The factory mock returns
            // this same instance on every GetInstance call, and TearDown disposes it.
            _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
            _realmFactory.Setup(x => x.GetInstance()).Returns(_realm);

            // Only these mock objects are registered. The view model receives _container, so its
            // dependencies come from these constants.
            _container.RegisterConstant(_storeService.Object);
            _container.RegisterConstant(_userManager.Object);
            _container.RegisterConstant(_navigationService.Object);
            _container.RegisterConstant(_realmFactory.Object);
            _container.RegisterConstant(_dialogService.Object);
            _container.RegisterConstant(_settingsRepository.Object);
            _container.RegisterConstant(_unlimitedInfoRepository.Object);
            _container.RegisterConstant(_trialValidator.Object);

            // Runs only after all registrations, so the global container already holds every mock.
            // RealmHolder is then initialised, and SetUp waits on it before any test body runs.
            IoCContainer.ConfigureContainer(_container);
            RealmHolder.Init();
            RealmHolder.WaitForInit();
        }

        [TearDown]
        public void TearDown()
        {
            // The Realm instance is disposed before the FakeRealmConfig it was opened from.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        #region Events

        [Test]
        public void BuyPackageCommand_ShowsDialog_UserIsNotLoggedIntoRalmetraAccount()
        {
            _userManager.SetupGet(x => x.OperationInProgress).Returns(Observable.Return(false));
            // Activated but not signed in with Ralmetra is the state under test.
            _appConfig.SetupGet(x => x.IsActivated).Returns(true);
            _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(false);
            // Empty completes without producing a DialogResult, so no button outcome follows the
            // dialog.
            _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Empty<DialogResult>());

            var package = DummyPackage();

            using (var viewModel = new ForceLoginStoreViewModel(_container))
            {
                // Publishes a successful product result containing one package, so the buy command
                // has a package available. The view model is cast to StoreViewModel to reach
                // BuyPackageCommand.
                StoreEvents.AvailableProductResultReceived.Publish(Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(package.AsEnumerable()));
                ((StoreViewModel)viewModel).BuyPackageCommand.Execute(null);
            }

            // Without a Times argument, Verify passes if ShowMessage was called at least once.
            _dialogService.Verify(
                x => x.ShowMessage(
                    It.IsAny<IMessageDialogModel>()));
        }

        #endregion

        #region Methods

        [Test]
        public void OnAppLoginClosedEvent_NavigateToDashboardIsPublished_ServerErrorCodeDeviceCount()
        {
            _userManager.SetupGet(x => x.OperationInProgress).Returns(Observable.Return(false));
            // An error code is set while the user is activated and signed in. The test expects
            // this path to end in a dashboard navigation request.
            _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.NoMoreDevicesAvailable);
            _appConfig.SetupGet(x => x.IsActivated).Returns(true);
            _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(true);
            // GoBack reports success as a Some of Unit, so any navigation back completes without
            // an error.
            _navigationService.Setup(x => x.GoBack(It.IsAny<bool>()))
                .Returns(Observable.Return(Unit.Default.Some<Unit, Exception>()));
            bool wasPublished = false;
            // The subscription is made before the view model exists, so a request published during
            // construction or during the event is not missed. Take(1) ends it after the first
            // request.
            var subscription = EventsHub.EventsStream<StoreEvents.NavigateToDashboardRequest>()
                .Take(1)
                .Subscribe(_ =>
                {
                    wasPublished = true;
                });
            using (new ForceLoginStoreViewModel(_container))
            {
                AppLoginEvents.AppLoginClosed.Publish();
            }
            // EventsHub is static, so the subscription is disposed here to keep it from observing
            // events in later tests.
            subscription.Dispose();

            Assert.IsTrue(wasPublished);
        }

        /// <summary>
        /// The same dialog expectation is checked once for each of these five UnlimitedAccess
        /// values.
        /// </summary>
        [TestCase(UnlimitedAccess.GooglePlaySubscription)]
        [TestCase(UnlimitedAccess.IosSubscription)]
        [TestCase(UnlimitedAccess.BookBeat)]
        [TestCase(UnlimitedAccess.RalmetraUnlimited)]
        [TestCase(UnlimitedAccess.Kavita)]
        public void OnAppLoginClosedEvent_ShowsDialog_UserWithUnlimitedAccessIsSignedIn(UnlimitedAccess accessKind)
        {
            _userManager.SetupGet(x => x.OperationInProgress).Returns(Observable.Return(false));
            _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.None);
            _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(accessKind);
            _appConfig.SetupGet(x => x.IsActivated).Returns(true);
            _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(true);
            _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Empty<DialogResult>());
            using (new ForceLoginStoreViewModel(_container))
            {
                AppLoginEvents.AppLoginClosed.Publish();
            }

            _dialogService.Verify(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()));
        }

        [Test]
        public void OnAppLoginClosedEvent_NavigateToDashboardIsPublished_UserClosesDialog()
        {
            _userManager.SetupGet(x => x.OperationInProgress).Returns(Observable.Return(false));
            _unlimitedInfo.SetupGet(x => x.ErrorCode).Returns(UnlimitedError.None);
            _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.RalmetraUnlimited);
            _appConfig.SetupGet(x => x.IsActivated).Returns(true);
            _appConfig.SetupGet(x => x.IsSignedInWithRalmetra).Returns(true);
            // Returning Ok stands for the user dismissing the dialog. The test expects this to be
            // followed by the dashboard request.
            _dialogService.Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(DialogResult.Ok));

            var wasPublished = false;
            var subscription = EventsHub.EventsStream<StoreEvents.NavigateToDashboardRequest>()
                .Take(1)
                .Subscribe(_ =>
                {
                    wasPublished = true;
                });
            using (new ForceLoginStoreViewModel(_container))
            {
                AppLoginEvents.AppLoginClosed.Publish();
            }
            subscription.Dispose();

            Assert.IsTrue(wasPublished);
            _dialogService.Verify(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()));
        }

        #endregion

        /// <summary>
        /// Builds a package with ID "1", fixed text fields and no row info. Only the trial flag can
        /// be changed, and it defaults to true.
        /// </summary>
        private static StorePackage DummyPackage(bool allowTrial = true)
        {
            return new StorePackage(
                "1",
                "title",
                "description",
                "trial",
                false,
                Enumerable.Empty<StorePackageRowInfo>(),
                allowTrial);
        }
    }
}
