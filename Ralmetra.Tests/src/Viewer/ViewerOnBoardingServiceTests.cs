/*
 * Builds the global DryIoc container that ViewerOnBoardingService is given, holding loose mocks of
 * the onboarding service and the settings reader, and checks that the constructor throws
 * ArgumentNullException for a null container or a null onboarding target. Setup runs before every
 * test, so each test gets fresh mocks registered in a new container.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Viewer
{
    [TestFixture]
    public class ViewerOnBoardingServiceTests
    {
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        private DryIocAdapter _container;
        private Mock<IOnBoardingService> _onBoardingService;
        private Mock<IViewerOnBoardingTarget> _viewerOnBoardingTarget;
        private Mock<ISettingsReader> _settingsReader;

        [SetUp]
        public void Setup()
        {
            // The provider is a shared static instance, so it is initialised again before every
            // test.
            _schedule.Init(true);

            _onBoardingService = new Mock<IOnBoardingService>(MockBehavior.Default)
                .SetupAllProperties();
            _onBoardingService.Setup(x => x.LockTouch());
            _onBoardingService.Setup(x => x.UnlockTouch());

            _settingsReader = new Mock<ISettingsReader>(MockBehavior.Default)
                .SetupAllProperties();

            _viewerOnBoardingTarget = new Mock<IViewerOnBoardingTarget>(MockBehavior.Default)
                .SetupAllProperties();
            _container = new DryIocAdapter();
            // Each registration is a factory returning the current test's mock, so anything
            // resolving these interfaces gets the same instances the test configures.
            _container.RegisterType<ISettingsReader>(() => _settingsReader.Object);
            _container.RegisterType<IOnBoardingService>(() => _onBoardingService.Object);
            
            // This makes the new container the global one; the tests read it back through
            // IoCContainer.Instance.
            IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void Constructor_ThrowsArgumentNullException_WhenContainerIsNull()
        {
            //Arrange
            _onBoardingService.Setup(x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>())).Returns(false);
            _viewerOnBoardingTarget.SetupGet(x => x.SwitchToAudioView).Returns(Option.None<ISwitchToAudioView>());

            //Act
            //Assert
            Assert.Throws<ArgumentNullException>(() => new ViewerOnBoardingService(null!, _viewerOnBoardingTarget.Object, TimeSpan.Zero));
        }

        [Test]
        public void Constructor_ThrowsArgumentNullException_WhenOnBoardingTargetsNull()
        {
            //Arrange
            _onBoardingService.Setup(x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>())).Returns(false);
            _viewerOnBoardingTarget.SetupGet(x => x.SwitchToAudioView).Returns(Option.None<ISwitchToAudioView>());


            //Act
            //Assert

            Assert.Throws<ArgumentNullException>(() =>
                new ViewerOnBoardingService(IoCContainer.Instance!, null!, TimeSpan.Zero));
        }
        
        

        private IViewerOnBoardingService CreateSut()
        {
            return new ViewerOnBoardingService(IoCContainer.Instance!, _viewerOnBoardingTarget.Object, TimeSpan.Zero);
        }
    }

}
