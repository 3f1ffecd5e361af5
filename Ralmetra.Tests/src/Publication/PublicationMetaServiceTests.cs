/*
 * Before each test, creates loose mocks of the realm factory and sync request controller with
 * property tracking and registers them in a new container, which is not installed as the global
 * container.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Domain;
using NUnit.Framework;
using Moq;

namespace Ralmetra.Tests.Publication;

[TestFixture]
public class PublicationMetaServiceTests
{
    private Mock<IRealmFactory> _realmFactory  = null!;
    private Mock<ISyncRequestController> _syncRequestController = null!;
    private IContainer _container = null!;

    [SetUp]
    public void SetUp()
    {
        _realmFactory = new Mock<IRealmFactory>(MockBehavior.Loose).SetupAllProperties();
        _syncRequestController = new Mock<ISyncRequestController>(MockBehavior.Loose).SetupAllProperties();

        _container = new DryIocAdapter();
        // Registered as factory delegates that return the mock from the current field, rather than
        // as constants.
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        _container.RegisterType<ISyncRequestController>(() => _syncRequestController.Object);
    }
}
