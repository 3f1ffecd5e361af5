/*
 * Builds a new container for each test that holds the immediate schedule provider and loose
 * repository mocks, and installs it as the global container. It then adds a real realm factory
 * over a fake realm configuration and a sync request controller mock. A realm from that factory is
 * opened at the end of SetUp. TearDown disposes the realm together with its fake configuration.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Api3.Reviews;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Core.Comm.Data.Api3.Reviews.RalmetraStore;
using NUnit.Framework;
using Moq;
using Moq.Protected;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain;
using Realms;

namespace Ralmetra.Tests.Publication;

[TestFixture]
public class PublicationRatingServiceTest
{
    private Mock<IReadRepository<IPublication>> _readRepository = null!;
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private IContainer _container = null!;
    private Realm _realm = null!;
    private IRealmFactory _realmFactory = null!;
    private Mock<ISyncRequestController> _syncRequestController = null!;
    private Mock<IPublicationRepository> _publicationRepository = null!;
    private Mock<IPublicationWriteRepository> _publicationWriteRepository = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    [SetUp]
    public void SetUp()
    {
        _container = new DryIocAdapter();

        _readRepository = new Mock<IReadRepository<IPublication>>(MockBehavior.Loose);
        _publicationWriteRepository = new Mock<IPublicationWriteRepository>(MockBehavior.Loose);
        _publicationRepository = new Mock<IPublicationRepository>(MockBehavior.Loose);
        // The shared immediate provider is registered under the IScheduleProvider interface so it
        // resolves through that type.
        _container.RegisterConstant<IScheduleProvider>(_schedule);
        _container.RegisterConstant(_readRepository.Object);
        _container.RegisterConstant(_publicationWriteRepository.Object);
        _container.RegisterConstant(_publicationRepository.Object);

        // Installed before the realm factory and sync controller are registered, so those later
        // registrations go into the same container object that was passed in here.
        IoCContainer.ConfigureContainer(_container);

        _fakeRealmConfig = new FakeRealmConfig();
        // A real realm factory over the fake configuration rather than a mock, so realm access
        // goes to a realm opened from that configuration.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        _syncRequestController = new Mock<ISyncRequestController>(MockBehavior.Loose);
        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_syncRequestController.Object);

        // The setups come after registration but act on the same mock instances, so they still
        // apply to the registered objects.
        _syncRequestController.SetupAllProperties();
        _publicationRepository.SetupAllProperties();
        _publicationWriteRepository.SetupAllProperties();

        // Opened last, after every registration, and disposed in TearDown.
        _realm = _realmFactory.GetInstance();
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed first, then the fake configuration it was opened from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }
}
