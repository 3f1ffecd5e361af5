/*
 * Unit tests for DashboardViewModel that pin down when it refreshes personalized lists and when it
 * reloads dashboard panels. Setup swaps most collaborators for loose Moq mocks whose streams are
 * empty observables that complete at once without emitting. It then registers those mocks in a
 * DryIoc-backed container and initialises the Realm holder. Each test overrides only the members
 * it needs and builds a view model from IoCContainer.Instance inside a using block. It then drives
 * the view model through navigation or activation calls, pushes events through a mock or a
 * subject, and verifies call counts on the mocked services. TearDown disposes the Realm and clears
 * Application.Current before the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dashboard;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using Prism.Navigation;
using Realms;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Assert = NUnit.Framework.Assert;

namespace Ralmetra.Tests.Dashboard
{
    [TestFixture]
    public class DashboardViewModelTests
    {
        /// <summary>
        /// Handed to IoCContainer.ConfigureContainer in Setup; the view models below are built from
        /// IoCContainer.Instance, not from this field.
        /// </summary>
        private IContainer _container;
        private IRealmFactory _realmFactory;
        /// <summary>
        /// The one Realm instance Setup opens from the factory; TearDown disposes it after each
        /// test.
        /// </summary>
        private Realm _realm;
        private Mock<IUserManager> _userManager;
        private Mock<ISyncManager> _syncManager;
        private Mock<IAppConfig> _appConfig;
        private Mock<IPublicationNotificationService> _publicationNotificationService;
        /// <summary>
        /// Shared across tests and passed to ObservableExtensions.Init. Every verification below
        /// runs straight after the triggering call with no waiting, so the tests count on the
        /// reactions having happened synchronously by then.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private Mock<IHeaderStatsService> _headerStatsService;
        private Mock<ICoverDownloadService> _coverDownloadService;
        private Mock<IPublicationAvailabilityService> _publicationAvailabilityService;
        private Mock<IRalmetraDialogService> _ralmetraDialogService;
        private Mock<IPersonalizedListsService> _personalizedListsService;
        private Mock<INavigationService> _navigationService;
        private Mock<IPublicationOpenHandler> _publicationOpenHandler;
        private Mock<IDashboardPanelService> _dashboardPanelService;
        private Mock<IPublicationModelFactory> _publicationModelFactory;
        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<ISettingsRepository> _settingsRepository;
        private Mock<IPersonalizedListsRepository> _personalizedListsRepository;
        private Mock<IMainScreenTabsController> _mainScreenTabsController;
        private Mock<IAppThemeProvider> _appThemeProvider;
        /// <summary>
        /// Gives the real RealmFactory its configuration, so the tests run against a real Realm
        /// instead of a mocked one.
        /// </summary>
        private FakeRealmConfig _fakeRealmConfig;
        /// <summary>
        /// Returned by the mocked IUnlimitedInfoRepository.GetCurrent; the panel tests set
        /// GetUnlimitedAccess on it per case.
        /// </summary>
        private Mock<IUnlimitedInfo> _unlimitedInfo;
        private Mock<IAppNavigationService> _appNavigationService;
        private Mock<IPlatformInfo> _platformInfo;

        [SetUp]
        public void Setup()
        {
            // Runs before anything else in Setup, so any observable pipeline created afterwards
            // sees the immediate schedule provider.
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);
            
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            _realm = _realmFactory.GetInstance();

            // MockBehavior.Default is Moq's loose mode: members without a setup return default
            // values instead of throwing. The setups below only cover members whose default would
            // not suit construction or navigation.
            _userManager = new Mock<IUserManager>(MockBehavior.Default);
            _syncManager = new Mock<ISyncManager>(MockBehavior.Default);
            _unlimitedInfo = new Mock<IUnlimitedInfo>(MockBehavior.Default);
            _headerStatsService = new Mock<IHeaderStatsService>(MockBehavior.Default);
            _mainScreenTabsController = new Mock<IMainScreenTabsController>(MockBehavior.Default);
            _navigationService = new Mock<INavigationService>(MockBehavior.Default);
            _publicationOpenHandler = new Mock<IPublicationOpenHandler>(MockBehavior.Default);
            _publicationAvailabilityService = new Mock<IPublicationAvailabilityService>(MockBehavior.Default);
            _personalizedListsService = new Mock<IPersonalizedListsService>(MockBehavior.Default);
            _ralmetraDialogService = new Mock<IRalmetraDialogService>(MockBehavior.Default);
            _dashboardPanelService = new Mock<IDashboardPanelService>(MockBehavior.Default);
            _publicationNotificationService = new Mock<IPublicationNotificationService>(MockBehavior.Default);
            _publicationModelFactory = new Mock<IPublicationModelFactory>(MockBehavior.Default);
            _publicationRepository = new Mock<IPublicationRepository>(MockBehavior.Default);
            _coverDownloadService = new Mock<ICoverDownloadService>(MockBehavior.Default);
            _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>(MockBehavior.Default);
            _settingsRepository = new Mock<ISettingsRepository>(MockBehavior.Default);
            _personalizedListsRepository = new Mock<IPersonalizedListsRepository>(MockBehavior.Default);
            _appThemeProvider = new Mock<IAppThemeProvider>(MockBehavior.Default);
            _appNavigationService = new Mock<IAppNavigationService>(MockBehavior.Default);
            _platformInfo = new Mock<IPlatformInfo>(MockBehavior.Default);

            // An empty stream means no sync state is ever reported, unless a test swaps in its own
            // subject as the panel tests do.
            _syncManager.Setup(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            _appConfig = new Mock<IAppConfig>(MockBehavior.Default);
            _publicationNotificationService.Setup(x => x.PublicationForceRefreshStream).Returns(Observable.Empty<Guid>());
            _publicationNotificationService.Setup(x => x.TrashesChangeStream).Returns(Observable.Empty<Unit>());
            _publicationNotificationService.Setup(x => x.PublicationRemovedStream).Returns(Observable.Empty<Unit>());
            // Construction reads configuration through this property, so raising PropertyChanged
            // on _appConfig reaches whatever the view model attached through AppConfig.
            _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
            // FreeTrial is the baseline state. The panel tests vary only GetUnlimitedAccess, not
            // State.
            _unlimitedInfo.SetupGet(x => x.State).Returns(UnlimitedState.FreeTrial);
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(_unlimitedInfo.Object);
            _coverDownloadService.SetupGet(x => x.CoverDownloadedStream).Returns(Observable.Empty<CoverDownloadItem>());
            // An empty list is the "no local data" baseline. The first test relies on it to expect
            // a refresh, and the other list tests replace it with one list.
            _personalizedListsService.Setup(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>())).Returns(
                new List<PersonalizedPublicationListDto>());
            // Observable.Empty completes at once, so a triggered refresh finishes during the call
            // that caused it and can be counted right away.
            _personalizedListsService.Setup(x => x.Refresh()).Returns(Observable.Empty<Unit>());
            _headerStatsService.Setup(x => x.LoadInfo()).Returns(Observable.Empty<(string totalBooks, string totalAudiobooks)>());
            // Any repository and any count yield no recently read publications. The model factory
            // below likewise yields no models for any input.
            _publicationAvailabilityService.Setup(x => x.AvailableRecentlyRead(It.IsAny<IPublicationRepository>(), It.IsAny<int>()))
                .Returns(Enumerable.Empty<IPublication>());
            _publicationModelFactory.Setup(x => x.BuildFromPublications(It.IsAny<IEnumerable<IPublication>>(), It.IsAny<bool>()))
                .Returns(Enumerable.Empty<IPublicationModel>());
            _appThemeProvider.Setup(x => x.CurrentTheme).Returns(AppTheme.Unspecified);
            _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);
            
            // The container is built only after every mock and its setups exist. The constant
            // registrations below capture the mock objects as they are at that moment.
            _container = new DryIocAdapter();
            ConfigureContainer();
        }

        /// <summary>
        /// Installs the default registrations first and then registers the mocks and the Realm
        /// factory for the same service types, so the view model resolves these mocks.
        /// </summary>
        private void ConfigureContainer()
        {
            IoCContainer.ConfigureContainer(_container);
            // RegisterType lambdas read the field each time the service is resolved.
            // RegisterConstant stores the object passed now. Both give the same instance, because
            // the fields are not reassigned after Setup.
            _container.RegisterType<IUserManager>(() => _userManager.Object);
            _container.RegisterType<ISyncManager>(() => _syncManager.Object);
            _container.RegisterType<IHeaderStatsService>(() => _headerStatsService.Object);
            _container.RegisterType<IMainScreenTabsController>(() => _mainScreenTabsController.Object);
            _container.RegisterType<INavigationService>(() => _navigationService.Object);
            _container.RegisterType<IPublicationOpenHandler>(() => _publicationOpenHandler.Object);
            _container.RegisterType<IPublicationAvailabilityService>(() => _publicationAvailabilityService.Object);
            _container.RegisterType<IPersonalizedListsService>(() => _personalizedListsService.Object);
            _container.RegisterType<IRalmetraDialogService>(() => _ralmetraDialogService.Object);
            _container.RegisterType<IDashboardPanelService>(() => _dashboardPanelService.Object);
            _container.RegisterType<IPublicationNotificationService>(() => _publicationNotificationService.Object);
            _container.RegisterConstant(_coverDownloadService.Object);
            _container.RegisterConstant(_realmFactory);
            _container.RegisterConstant(_publicationModelFactory.Object);
            _container.RegisterConstant(_publicationRepository.Object);
            _container.RegisterConstant(_settingsRepository.Object);
            _container.RegisterConstant(_unlimitedInfoRepository.Object);
            _container.RegisterConstant(_personalizedListsRepository.Object);
            _container.RegisterConstant(_appThemeProvider.Object);
            _container.RegisterConstant(_appNavigationService.Object);
            _container.RegisterConstant(_platformInfo.Object);
        
            // Init is followed by WaitForInit, so the Realm holder is ready before any test builds
            // a view model.
            RealmHolder.Init();
            RealmHolder.WaitForInit();
        }

        [TearDown]
        public void TearDown()
        {
            // Clears setups and recorded calls on the repository mock. Setup also creates a fresh
            // one, so each test starts with no prior calls either way.
            _publicationRepository.Reset();
            _realm.Dispose();
            // Application.Current is static, so clearing it keeps an application instance from
            // carrying over into the next test.
            Application.Current = null;
        }

        [Test]
        public void OnNavigatedTo_NoLocalData_RefreshPersonalizedLists_InvokedOnce()
        {
            // With IsExpired false and the baseline empty local list, the only visible reason left
            // for a refresh is the missing local data.
            _personalizedListsService.Setup(x => x.IsExpired()).Returns(false);
            
            using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
            {
                viewModel.OnNavigatedTo();
                // OnBecomeInactive is called before the check. The expected count stays exactly
                // one across navigation and deactivation, so leaving the screen must not cause a
                // second refresh.
                viewModel.OnBecomeInactive();
                _personalizedListsService.Verify(x => x.Refresh(), Times.Once);
            }
        }
        
        [Test]
        public void OnNavigatedTo_CorrectLocalData_RefreshPersonalizedLists_NoInvoked()
        {
            // A single list titled "test" with no publications is enough to count as valid local
            // data once GetAllValidLocal returns it.
            var list = new Mock<IPersonalizedPublicationList>();
            list.Setup(x => x.Title).Returns("test");
            list.Setup(x => x.Publications).Returns(new List<IPersonalizedPublication>());
            _personalizedListsService.Setup(x => x.IsExpired()).Returns(false);
            _personalizedListsService.Setup(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>())).Returns(
                new List<PersonalizedPublicationListDto>{new PersonalizedPublicationListDto(list.Object)});
            
            using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
            {
                viewModel.OnNavigatedTo();
                // Assert.Multiple reports both verifications even if the first one fails.
                Assert.Multiple(() =>
                {
                    // Local data is read exactly once per navigation. Because that data exists and
                    // is not expired, Refresh must not be called.
                    _personalizedListsService.Verify(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>()), Times.Once);
                    _personalizedListsService.Verify(x => x.Refresh(), Times.Never);
                });
            }
        }
        
        [Test]
        public void OnNavigatedTo_UserLoginEvent_CorrectLocalData_RefreshPersonalizedLists_InvokedOnce()
        {
            var list = new Mock<IPersonalizedPublicationList>();
            list.Setup(x => x.Title).Returns("test");
            list.Setup(x => x.Publications).Returns(new List<IPersonalizedPublication>());
            _personalizedListsService.Setup(x => x.IsExpired()).Returns(false);
            _personalizedListsService.Setup(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>())).Returns(
                new List<PersonalizedPublicationListDto>{new PersonalizedPublicationListDto(list.Object)});
            // Repeats the Setup binding. This makes explicit that the _appConfig raising the event
            // below is the one the view model reads.
            _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
            // The login flag reads true when the view model checks it after the property change
            // event.
            _appConfig.Setup(x => x.IsUserLoggedIn).Returns(true);
            
            using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
            {
                viewModel.OnNavigatedTo();
                // The `PropertyChanged += null` lambda only tells Moq which event to raise. The
                // event names IsUserLoggedIn, and the test expects that name alone to force one
                // Refresh even though valid local data exists.
                _appConfig.Raise(x => x.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs(nameof(IAppConfig.IsUserLoggedIn)));
                Assert.Multiple(() =>
                {
                    _personalizedListsService.Verify(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>()), Times.Once);
                    _personalizedListsService.Verify(x => x.Refresh(), Times.Once);
                });
            }
        }
        
        [Test]
        public void OnNavigatedTo_LastSyncEvent_CorrectLocalData_RefreshPersonalizedLists_NoInvoked()
        {
            var list = new Mock<IPersonalizedPublicationList>();
            list.Setup(x => x.Title).Returns("test");
            list.Setup(x => x.Publications).Returns(new List<IPersonalizedPublication>());
            _personalizedListsService.Setup(x => x.IsExpired()).Returns(false);
            _personalizedListsService.Setup(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>())).Returns(
                new List<PersonalizedPublicationListDto>{new PersonalizedPublicationListDto(list.Object)});
            _settingsRepository.Setup(x => x.AppConfig).Returns(_appConfig.Object);
            _appConfig.Setup(x => x.IsUserLoggedIn).Returns(true);
            
            using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
            {
                viewModel.OnNavigatedTo();
                // Same setup as the login test, but the event names LastSync. It acts as the
                // control case: a change to any other property must not cause a refresh.
                _appConfig.Raise(x => x.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs(nameof(IAppConfig.LastSync)));
                Assert.Multiple(() =>
                {
                    _personalizedListsService.Verify(x => x.GetAllValidLocal(It.IsAny<IPersonalizedListsRepository>()), Times.Once);
                    _personalizedListsService.Verify(x => x.Refresh(), Times.Never);
                });
            }
        }

        /// <summary>
        /// Six access states, each expected to give the same result once sync reports false. Panel
        /// reloading after sync must not depend on the access value in these cases.
        /// </summary>
        [TestCase(UnlimitedAccess.NeedBuyUnlimited)]
        [TestCase(UnlimitedAccess.NoSubscription)]
        [TestCase(UnlimitedAccess.AllFreeTrialPublicationsWereUsed)]
        [TestCase(UnlimitedAccess.Gift)]
        [TestCase(UnlimitedAccess.Support)]
        [TestCase(UnlimitedAccess.NeedSync)]
        public void PanelsShouldBeReloaded_WhenSyncIsEndedAndUnlimitedAccessIsInAnyState(UnlimitedAccess unlimitedAccess)
        {
            // A plain Subject delivers only to observers already subscribed. The value is
            // therefore pushed after OnBecomeActive, and a value pushed before it would reach no
            // subscription made then.
            using (var behaviorSubject = new Subject<bool>())
            {
                _syncManager.Setup(x => x.IsSynchronizing).Returns(behaviorSubject);
                _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(unlimitedAccess);
                // ProvidePanels returns an empty stream, so its call count is the only observable
                // effect.
                _dashboardPanelService.Setup(x => x.ProvidePanels(It.IsAny<IUnlimitedInfo>()))
                    .Returns(Observable.Empty<IEnumerable<IDashboardPanelModel>>());

                using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
                {
                    viewModel.OnBecomeActive();
                    behaviorSubject.OnNext(false);
                    // Times.Once counts calls made during OnBecomeActive as well as after the
                    // false value. Activation alone plus the end of sync must produce exactly one
                    // panel load.
                    _dashboardPanelService.Verify(x => x.ProvidePanels(It.IsAny<IUnlimitedInfo>()), Times.Once);
                }
            }
        }
    
        [Test]
        public void PanelsShouldNotBeReloaded_WhenSyncIsInProgressAndUnlimitedAccessIsNeedSync()
        {
            using (var behaviorSubject = new Subject<bool>())
            {
                // This subject feeds the view model only true. That is the counterpart to the test
                // above, where false triggered the reload.
                _syncManager.Setup(x => x.IsSynchronizing).Returns(behaviorSubject);
                _unlimitedInfo.Setup(x => x.GetUnlimitedAccess()).Returns(UnlimitedAccess.NeedSync);
                _dashboardPanelService.Setup(x => x.ProvidePanels(It.IsAny<IUnlimitedInfo>()))
                    .Returns(Observable.Empty<IEnumerable<IDashboardPanelModel>>());

                using (var viewModel = new DashboardViewModel(IoCContainer.Instance))
                {
                    viewModel.OnBecomeActive();
                    behaviorSubject.OnNext(true);
                    // While sync reports true and access is NeedSync, no panel load may happen,
                    // neither on activation nor on the pushed value.
                    _dashboardPanelService.Verify(x => x.ProvidePanels(It.IsAny<IUnlimitedInfo>()), Times.Never);
                }
            }
        }
    }
}
