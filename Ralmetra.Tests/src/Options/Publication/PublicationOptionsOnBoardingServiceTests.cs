/*
 * Tests the constructor and event handling of PublicationOptionsOnBoardingService. Setup builds
 * fresh Moq mocks for the onboarding service, app info storage and app info service. It registers
 * them in a DryIoc adapter and installs that adapter as the global IoCContainer, so the service
 * gets the mocks when it resolves through IoCContainer.Instance. Each test may swap one of the
 * delegate fields before CreateSut reads them. The event tests build the service in a using block
 * and publish PublicationOptionsOpened inside it. After the block ends, they check which delegates
 * and mock calls were hit.
 */
using Moq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Events.Options;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using NUnit.Framework;
using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Options;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;

namespace Ralmetra.Tests.Options.Publication
{
    [TestFixture]
    public class PublicationOptionsOnBoardingServiceTests
    {
        private Mock<IOnBoardingService> _onBoardingService;
        private Mock<IAppInfoStorage> _appInfoStorage;
        private Mock<IAppInfoService> _appInfoService;

        private Mock<IPublicationOptionsOnBoardingTarget> _onBoardingTarget;
        private DryIocAdapter _container;
        /// <summary>
        /// These delegates are fields, not locals, so a test can replace one before calling
        /// CreateSut. The delegate then in the field is the one passed to the constructor.
        /// </summary>
        private Func<PublicationSubMenuKind> _subMenuKindFactory;
        private Func<bool> _canBeSharedFactory;
        private Func<bool> _canBeRatedFactory;
        private Func<bool> _canBeOpenedInCatalogue;
        private readonly TestScheduleProvider _testSchedule = TestScheduleProvider.Instance;
        private readonly long _timeInterval = TimeSpan.FromSeconds(1).Ticks;
        private const int OpenInCatalogueOnBoardingVersionCode = 3_12_00_01;

        [SetUp]
        public void Setup()
        {
            // Runs before any mock or container is built, so every service made in a test sees
            // this scheduler setup.
            ObservableExtensions.Init(_testSchedule, true);

            // Reset in each Setup so one test's override never leaks into the next: submenu
            // Unknown, and share, rate and catalogue all allowed.
            _subMenuKindFactory = () => PublicationSubMenuKind.Unknown;
            _canBeSharedFactory = () => true;
            _canBeRatedFactory = () => true;
            _canBeOpenedInCatalogue = () => true;

            _onBoardingService = new Mock<IOnBoardingService>();
            _appInfoStorage = new Mock<IAppInfoStorage>();
            _appInfoService = new Mock<IAppInfoService>();
            _onBoardingTarget = new Mock<IPublicationOptionsOnBoardingTarget>();
            _container = new DryIocAdapter();

            // Each registration returns the current test's mock object. The mocks are recreated in
            // every Setup, so setups and verifications never carry across tests.
            _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);
            _container.RegisterType<IAppInfoStorage>(() => _appInfoStorage.Object);
            _container.RegisterType<IAppInfoService>(() => _appInfoService.Object);
            // Makes the adapter the global container. The later tests reach it through
            // IoCContainer.Instance rather than through _container.
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
        {
            // Every other argument is a valid default, so the exception can only come from the
            // null container.
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(null, 
                    _onBoardingTarget.Object, 
                    _subMenuKindFactory,
                    _canBeSharedFactory,
                    _canBeRatedFactory,
                    _canBeOpenedInCatalogue));
        }

        [Test]
        public void Constructor_OnBoardingTargetsIsNull_ThrowsArgumentNullException()
        {
            // From here on the container argument is IoCContainer.Instance, which keeps the null
            // argument under test the only invalid one.
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(IoCContainer.Instance, null,
                    _subMenuKindFactory,
                    _canBeSharedFactory,
                    _canBeRatedFactory,
                    _canBeOpenedInCatalogue));
        }

        [Test]
        public void Constructor_SubMenuKindIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(IoCContainer.Instance, 
                    _onBoardingTarget.Object, 
                    null,
                    _canBeSharedFactory,
                    _canBeRatedFactory,
                    _canBeOpenedInCatalogue));
        }

        [Test]
        public void Constructor_CanBeSharedIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(IoCContainer.Instance, 
                    _onBoardingTarget.Object, 
                    _subMenuKindFactory,
                    null,
                    _canBeRatedFactory,
                    _canBeOpenedInCatalogue));
        }

        [Test]
        public void Constructor_CanBeRatedIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(IoCContainer.Instance, 
                    _onBoardingTarget.Object, 
                    _subMenuKindFactory,
                    _canBeSharedFactory,
                    null,
                    _canBeOpenedInCatalogue));
        }

        [Test]
        public void Constructor_CanBeOpenedInCatalogueIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(
                () => new PublicationOptionsOnBoardingService(IoCContainer.Instance, 
                    _onBoardingTarget.Object, 
                    _subMenuKindFactory,
                    _canBeSharedFactory,
                    _canBeRatedFactory,
                    null));
        }

        [Test]
        public void Constructor_PublicationOptionsOpenedPublished_ChecksPublicationSubMenuKind()
        {
            var wasVerified = false;
            // Sets a flag when called. If the service never asks for the submenu kind, the
            // assertion below fails.
            _subMenuKindFactory = () =>
            {
                wasVerified = true;
                return PublicationSubMenuKind.SeriesList;
            };

            // The event is published while the service is still alive. The using block disposes
            // the service before the assertions run.
            using (CreateSut())
            {
                PublicationOptionEvents.PublicationOptionsOpened.Publish();
            }

            Assert.IsTrue(wasVerified);
        }

        [Test]
        public void Constructor_PublicationOptionsOpenedPublished_VerifyRatePublicationOnBoardingCanBeShown()
        {
            // IsAppUpdated is stubbed to false, so this test fixes that input rather than leaving
            // Moq's default.
            _appInfoStorage
                .Setup(x => x.IsAppUpdated())
                .Returns(false);

            var wasVerified = false;
            _canBeRatedFactory = () =>
            {
                wasVerified = true;
                return false;
            };

            // Sharing is turned off, so the share capability is not what the test depends on.
            _canBeSharedFactory = () => false;

            // CanShowOnBoarding returns true for any kind, so the onboarding service's answer is
            // not the input under test.
            _onBoardingService
                .Setup(x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>()))
                .Returns(true);

            using (CreateSut())
            {
                PublicationOptionEvents.PublicationOptionsOpened.Publish();
            }

            Assert.IsTrue(wasVerified);
            // Moq's Verify with no Times argument needs at least one call with exactly
            // PublicationRate, whatever other kinds were also queried.
            _onBoardingService.Verify(x => x.CanShowOnBoarding(OnBoardingKind.PublicationRate));
        }

        [Test]
        public void Constructor_PublicationOptionsOpenedPublished_VerifyShareOnBoardingCanBeShown()
        {
            _appInfoStorage
                .Setup(x => x.IsAppUpdated())
                .Returns(false);

            var wasVerified = false;
            // Mirrors the rate test with the roles swapped: rating is off and the share delegate
            // is the one that sets the flag.
            _canBeRatedFactory = () => false;

            _canBeSharedFactory = () =>
            {
                wasVerified = true;
                return false;
            };

            _onBoardingService
                .Setup(x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>()))
                .Returns(true);

            using (CreateSut())
            {
                PublicationOptionEvents.PublicationOptionsOpened.Publish();
            }

            Assert.IsTrue(wasVerified);
            _onBoardingService.Verify(x => x.CanShowOnBoarding(OnBoardingKind.PublicationShare));
        }

        /// <summary>
        /// Reads the delegate fields when called, not in Setup, so overrides made earlier in a test
        /// are passed to the constructor.
        /// </summary>
        private PublicationOptionsOnBoardingService CreateSut()
        {
            return new PublicationOptionsOnBoardingService(IoCContainer.Instance,
                _onBoardingTarget.Object, 
                _subMenuKindFactory,
                _canBeSharedFactory,
                _canBeRatedFactory,
                _canBeOpenedInCatalogue);
        }
    }
}
