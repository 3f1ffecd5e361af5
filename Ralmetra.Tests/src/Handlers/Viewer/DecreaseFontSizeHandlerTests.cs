/*
 * Checks that DecreaseFontSizeHandler, once constructed with the container, answers a published
 * DecreaseFontSize viewer event by calling DecreaseFontSize on the reader settings once when
 * CanDecreaseFontSize is true and never when it is false. The settings reach the handler through a
 * mocked ISettingsRepository whose Reader property returns the reader-settings mock. That
 * repository is registered in a per-test DryIoc container, which is also handed to IoCContainer.
 * Verify runs straight after Publish, so the call must already have happened when Publish returns.
 */
using Ralmetra.Handlers.Viewer;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using Ralmetra.Events.Viewer;
using Ralmetra.Core.Utils.Client;
using NUnit.Framework;
using System.Reactive.Linq;
using Realms;

namespace Ralmetra.Tests.Handlers.Viewer
{
    [TestFixture]
    public class DecreaseFontSizeHandlerTests
    {
        private readonly Mock<ISettingsRepository> _settingsRepository;

        private IContainer _container;
        private IRealmFactory _realmFactory;
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private readonly Mock<IReaderSettings> _readerSettings;
        private FakeRealmConfig _fakeRealmConfig;

        private Realm _realm;

        /// <summary>
        /// Both mocks are created once per fixture instance instead of per test, so TearDown must
        /// Reset them; otherwise setups and recorded calls from one test would carry into the next
        /// and skew Times.Once or Times.Never.
        /// </summary>
        public DecreaseFontSizeHandlerTests()
        {
            _settingsRepository = new Mock<ISettingsRepository>();
            _readerSettings = new Mock<IReaderSettings>();
        }

        [SetUp]
        public void SetUp()
        {
            _schedule.Init();
            _container = new DryIocAdapter();
            _fakeRealmConfig = new FakeRealmConfig();
            _realmFactory = RealmFactory.Create(_fakeRealmConfig);

            // Re-applied every SetUp because the Reset in TearDown clears property stubbing.
            _settingsRepository.SetupAllProperties();
            _readerSettings.SetupAllProperties();

            _container.RegisterType<IRealmFactory>(() => _realmFactory);
            _container.RegisterType<ISettingsRepository>(() => _settingsRepository.Object);

            IoCContainer.ConfigureContainer(_container);

            _realm = _realmFactory.GetInstance();
        }

        [TearDown]
        public void TearDown()
        {
            _settingsRepository.Reset();
            _readerSettings.Reset();
            _realm.Dispose();
            _fakeRealmConfig.Dispose();
        }

        [Test]
        public void Handle_Should_Call_DecreaseFontSize_When_CanDecreaseFontSize_Is_True()
        {
            // arrange
            _readerSettings.Setup(x => x.CanDecreaseFontSize).Returns(true);
            _readerSettings.Setup(x => x.DecreaseFontSize());

            // The handler can only reach _readerSettings through this property, so Verify on that
            // mock sees its call.
            _settingsRepository.Setup(x => x.Reader).Returns(_readerSettings.Object);
            
            // Built after the mocks are arranged; the using declaration disposes it only at the
            // end of the method, after Verify.
            using var handler = new DecreaseFontSizeHandler(_container);

            // act
            ViewerEvents.DecreaseFontSize.Publish();

            // assert
            _readerSettings.Verify(x => x.DecreaseFontSize(), Times.Once);
        }

        /// <summary>
        /// Same arrangement with the guard false: after one publish, DecreaseFontSize must have
        /// zero recorded calls.
        /// </summary>
        [Test]
        public void Handle_Should_Not_Call_DecreaseFontSize_When_CanDecreaseFontSize_Is_False()
        {
            // arrange
            _readerSettings.Setup(x => x.CanDecreaseFontSize).Returns(false);
            _readerSettings.Setup(x => x.DecreaseFontSize());

            _settingsRepository.Setup(x => x.Reader).Returns(_readerSettings.Object);
            
            using var handler = new DecreaseFontSizeHandler(_container);

            // act
            ViewerEvents.DecreaseFontSize.Publish();

            // assert
            _readerSettings.Verify(x => x.DecreaseFontSize(), Times.Never);
        }
    }
}
