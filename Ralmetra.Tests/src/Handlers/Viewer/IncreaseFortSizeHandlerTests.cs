/*
 * Verifies IncreaseFortSizeHandler against a mocked settings chain. A published IncreaseFontSize
 * viewer event should lead to exactly one IncreaseFontSize call on the reader settings when
 * CanIncreaseFontSize is true, and to none when it is false. Reader settings are reached through
 * the Reader property of a mocked ISettingsRepository. That repository is registered in a fresh
 * DryIoc container per test, which is also passed to IoCContainer.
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
    public class IncreaseFortSizeHandlerTests
    {
        /// <summary>
        /// Readonly mocks built in the constructor live for the whole fixture; TearDown resets both
        /// so that an IncreaseFontSize call recorded in the first test cannot make Times.Never fail
        /// in the second.
        /// </summary>
        private readonly Mock<ISettingsRepository> _settingsRepository;
        private readonly Mock<IReaderSettings> _readerSettings;

        private IContainer _container;
        private IRealmFactory _realmFactory;
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private FakeRealmConfig _fakeRealmConfig;

        private Realm _realm;

        public IncreaseFortSizeHandlerTests()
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

            // Property stubbing is restored here on every run, since Reset in TearDown wipes it.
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
            _readerSettings.Setup(x => x.CanIncreaseFontSize).Returns(true);
            _readerSettings.Setup(x => x.IncreaseFontSize());

            // Routes the handler's settings lookup to the reader-settings mock, whose invocations
            // Verify then counts.
            _settingsRepository.Setup(x => x.Reader).Returns(_readerSettings.Object);
            
            // Created only after arranging, so the handler sees the configured mocks; it is
            // disposed when the method returns, after the assertion.
            using var handler = new IncreaseFortSizeHandler(_container);

            // act
            ViewerEvents.IncreaseFontSize.Publish();

            // assert
            _readerSettings.Verify(x => x.IncreaseFontSize(), Times.Once);
        }

        /// <summary>
        /// With CanIncreaseFontSize false, a single publish must produce zero IncreaseFontSize
        /// calls even though the call is set up.
        /// </summary>
        [Test]
        public void Handle_Should_Not_Call_DecreaseFontSize_When_CanDecreaseFontSize_Is_False()
        {
            // arrange
            _readerSettings.Setup(x => x.CanIncreaseFontSize).Returns(false);
            _readerSettings.Setup(x => x.IncreaseFontSize());

            _settingsRepository.Setup(x => x.Reader).Returns(_readerSettings.Object);
            
            using var handler = new IncreaseFortSizeHandler(_container);

            // act
            ViewerEvents.IncreaseFontSize.Publish();

            // assert
            _readerSettings.Verify(x => x.IncreaseFontSize(), Times.Never);
        }
    }
}
