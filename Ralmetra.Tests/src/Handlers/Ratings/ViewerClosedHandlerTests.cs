/*
 * Builds the per-test environment for a ViewerClosed event handler. Each run gets a fresh DryIoc
 * container holding a Realm factory over a fake config and mocked dialog and publication services.
 * That container is handed to the static IoCContainer, and then a Realm is opened. TearDown
 * releases the handler, then the Realm, then the fake config behind it.
 */
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.ExtensionsMethods;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.Tests.Utils.Extensions;
using Moq;
using Ralmetra.Dialogs;
using Ralmetra.Events.UiEvents;
using Ralmetra.Mobile.Common.Services;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Ui.Handlers.UiEvents;
using Ralmetra.Core.Utils.Client;
using NUnit.Framework;
using System.Reactive.Linq;
using Realms;

namespace Ralmetra.Tests.Handlers.Ratings;

[TestFixture]
public class ViewerClosedHandlerTests
{
    private Mock<IDialogService> _dialogService;
    private IRealmFactory _realmFactory;
    private Mock<IPublicationRepository> _publicationRepository;
    private Mock<IEbook> _ebook;
    private IContainer _container;
    /// <summary>
    /// Shared singleton provider; each SetUp calls Init on it before anything else is built.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Realm _realm;
    private FakeRealmConfig _fakeRealmConfig;
    private IHandleEvent<ViewerClosed> _handler;

    [SetUp]
    public void SetUp()
    {
        _schedule.Init();
        _container = new DryIocAdapter();
        _fakeRealmConfig = new FakeRealmConfig();
        _realmFactory = RealmFactory.Create(_fakeRealmConfig);

        // SetupAllProperties makes every property on the mock keep and return the value last
        // assigned to it.
        _dialogService = new Mock<IDialogService>().SetupAllProperties();
        _publicationRepository = new Mock<IPublicationRepository>().SetupAllProperties();

        _ebook = new Mock<IEbook>().SetupAllProperties();

        // Each lambda reads its field when the container resolves it, and SetUp reassigns the
        // fields and builds a new container every time, so one test never receives another test's
        // factory or mocks.
        _container.RegisterType<IRealmFactory>(() => _realmFactory);
        _container.RegisterType<IDialogService>(() => _dialogService.Object);
        _container.RegisterType<IPublicationRepository>(() => _publicationRepository.Object);

        IoCContainer.ConfigureContainer(_container);

        _realm = _realmFactory.GetInstance();
    }

    [TearDown]
    public void TearDown()
    {
        _handler.Dispose();
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }
}
