/*
 * Sets up each test with a real realm factory built over a FakeRealmConfig and a strict mock of
 * the publication write repository. Both are registered as constants in a DryIoc container, and
 * then one realm instance is opened. TearDown releases that realm and then the config.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class AudioPositionChangedHandlerTest
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private IRealmFactory _realmFactory;
    private Realm _realm;
    private Mock<IPublicationWriteRepository> _publicationWriteRepository;
    private IContainer _container;
    private FakeRealmConfig _fakeRealmConfig;

    [SetUp]
    public void SetUp()
    {
        _schedule.Init();

        // arrange
        _container = new DryIocAdapter();

        _fakeRealmConfig = new FakeRealmConfig();
        // The factory is real rather than mocked, so realm reads and writes in a test go to the
        // database described by the fake config.
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);
        
        _publicationWriteRepository =
            new Mock<IPublicationWriteRepository>(MockBehavior.Strict);
        _publicationWriteRepository.SetupAllProperties();

        _container.RegisterConstant(_realmFactory);
        _container.RegisterConstant(_publicationWriteRepository.Object);
        IoCContainer.ConfigureContainer(_container);

        // The realm is opened only after the container is configured, and it is kept in a field so
        // TearDown can dispose it.
        _realm = _realmFactory.GetInstance();
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed before the config that produced it, the reverse of the order in
        // which they were made.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }
}
