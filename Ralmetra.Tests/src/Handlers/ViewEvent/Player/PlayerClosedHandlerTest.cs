/*
 * Prepares an isolated environment for a PlayerClosed handler. Each SetUp makes a new DryIoc
 * container with a Realm factory over a fake config and mocked dialog and publication services,
 * and passes it to the static IoCContainer. It then decodes a fixed encoded position and opens a
 * Realm. Audiobook and chapter mocks are rebuilt per test with property stubbing. TearDown
 * disposes the handler, the Realm, then the fake config that backs it.
 */
using Ralmetra.Core.Epub;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Bookmarks;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Common.Services;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Embeddeds.RealmModel;
using Ralmetra.Mobile.Db.ExtensionsMethods;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.Tests.Utils.Extensions;
using Ralmetra.Mobile.Ui.Handlers.ViewEvents;
using Moq;
using Ralmetra.Dialogs;
using Ralmetra.Events.ViewerEvents;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Embeddeds.Models;
using Ralmetra.Mobile.Db.LastPagesCache;
using Ralmetra.Mobile.Reader.Common.Locator.Audiobooks;
using Ralmetra.Core.Utils.Client;
using NUnit.Framework;
using System.Reactive.Linq;
using Realms;

namespace Ralmetra.Tests.Handlers.ViewEvent.Player
{
    [TestFixture]
    public class PlayerClosedHandlerTest
    {
        private Mock<IDialogService> _dialogService;
        private IRealmFactory _realmFactory;
        private Mock<IPublicationRepository> _publicationRepository;
        private Mock<IAudiobook> _audiobook;
        private Mock<IAudioChapter> _chapter;
        private IContainer _container;
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        /// <summary>
        /// Fixed long produced from its two arguments by EpubPosition.encodeLastPos; SetUp stores
        /// its decoded EpubPosition in _decodedPosition, so the fixture holds both forms.
        /// </summary>
        private readonly long _lastLocalPosition = EpubPosition.encodeLastPos(0, 379);
        private Realm _realm;
        private FakeRealmConfig _fakeRealmConfig;
        private IHandleEvent<Ralmetra.Events.Player.PlayerViewEvents.PlayerClosed> _handler;
        private EpubPosition _decodedPosition;

        [SetUp]
        public void SetUp()
        {
            _schedule.Init();
            _container = new DryIocAdapter();
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);

            _dialogService = new Mock<IDialogService>().SetupAllProperties();
            _publicationRepository = new Mock<IPublicationRepository>().SetupAllProperties();

            _audiobook = new Mock<IAudiobook>().SetupAllProperties();
            _chapter = new Mock<IAudioChapter>().SetupAllProperties();

            // Registered as lambdas over the fields, so resolving returns the instances created in
            // this SetUp run rather than earlier ones.
            _container.RegisterType<IRealmFactory>(() => _realmFactory);
            _container.RegisterType<IDialogService>(() => _dialogService.Object);
            _container.RegisterType<IPublicationRepository>(() => _publicationRepository.Object);

            IoCContainer.ConfigureContainer(_container);

            // Decoded afresh in every SetUp from the same readonly long, after the container is
            // configured and before the Realm is opened.
            _decodedPosition = EpubPosition.decodePosition(_lastLocalPosition);
            _realm = _realmFactory.GetInstance();
        }

        [TearDown]
        public void TearDown()
        {
            _handler.Dispose();
            // The Realm is closed before the fake config it was opened from is disposed.
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }
    }
}
