/*
 * NUnit tests for MainPublicationOptionsViewModel. Before each test, Setup opens a Realm from a
 * fresh FakeRealmConfig and creates loose mocks for the view model's services. It gives the two
 * stream properties empty observables and registers the realm factory and every mock in a new
 * DryIocAdapter. TearDown disposes the Realm and then the config. The one test checks that a null
 * container is rejected.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using System.Reactive.Linq;
using Realms;
using Ralmetra.Options.Manage;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Download;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews
{
    [TestFixture]
    public class MainPublicationOptionsViewModelTests
    {

        #region Fields

        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private DryIocAdapter _container;
        private IRealmFactory _realmFactory;
        private Mock<IPublicationModelFactory> _publicationModelFactory;
        private Mock<ISubMenuFlowController> _subMenuFlowController;
        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<IPublicationDownloadService> _publicationDownloadService;
        private Mock<IPublicationNotificationService> _publicationNotificationService;
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;

        #endregion Fields

        #region Public Methods

        [SetUp]
        public void Setup()
        {
            // The shared provider is re-initialised on every test run, because the field is shared
            // while the other state is rebuilt in each Setup.
            _schedule.Init(true);
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);
            // The instance is kept in a field so that TearDown can dispose it.
            _realm = _realmFactory.GetInstance();
            _publicationModelFactory = new Mock<IPublicationModelFactory>(MockBehavior.Loose);
            _subMenuFlowController = new Mock<ISubMenuFlowController>(MockBehavior.Loose);
            _publicationRepository = new Mock<IPublicationRepository>(MockBehavior.Loose);
            _publicationDownloadService = new Mock<IPublicationDownloadService>(MockBehavior.Loose);
            // Gives the stream a sequence that completes at once with no items, instead of the
            // loose mock's default value for the property.
            _publicationDownloadService.Setup(x => x.DownloadEventStream).Returns(Observable.Empty<DownloadInfo<PublicationDownloadError, PublicationDownloadItem>>());
            _publicationNotificationService = new Mock<IPublicationNotificationService>(MockBehavior.Loose);
            _publicationNotificationService.Setup(x => x.PublicationForceRefreshStream).Returns(Observable.Empty<Guid>());
            _container = new DryIocAdapter();
            ConfigureContainer();
        }

        [TearDown]
        public void TearDown()
        {
            // The Realm is disposed before the config that it was opened from.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        #endregion Public Methods

        #region Tests

        [Test]
        public void Creation_ThrowsANE_ContainerIsNull()
        {
            // Only the first argument is null, so the exception can come only from the container
            // check.
            Assert.Throws<ArgumentNullException>(() => new MainPublicationOptionsViewModel(null, Guid.Empty, PublicationSubMenuKind.Desc, string.Empty));
        }
        #endregion Tests

        #region Private Methods

        private void ConfigureContainer()
        {
            // The standard registrations run first, and the constants for the test doubles are
            // registered after them.
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant(_realmFactory);
            _container.RegisterConstant(_publicationModelFactory.Object);
            _container.RegisterConstant(_subMenuFlowController.Object);
            _container.RegisterConstant(_publicationRepository.Object);
            _container.RegisterConstant(_publicationDownloadService.Object);
            _container.RegisterConstant(_publicationNotificationService.Object);
            // Init is followed at once by WaitForInit, before any test body runs.
            RealmHolder.Init();
            RealmHolder.WaitForInit();
        }

        #endregion Private Methods
    }
}
