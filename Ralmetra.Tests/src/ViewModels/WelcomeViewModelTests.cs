/*
 * NUnit tests for WelcomeViewModel. A DryIoc-backed container is filled with Moq mocks and made
 * global before each test. The orientation, screen and platform mocks get fixed answers (portrait,
 * zero sizes, pixel ratio 1, phone and non-Droid flags), so that building the view model does not
 * meet unset values. The tests cover the null-container check and show that going back from screen
 * 0 leaves the screen number unchanged.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.UI;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Ralmetra.ViewModels.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.ViewModels
{
    [TestFixture]
    public class WelcomeViewModelTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this is already set when the
        /// constructor passes it to Init.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        private Mobile.IoC.DryIoc.DryIocAdapter _container;
        private Mock<IAppNavigationService> _navigationService;
        private Mock<IDatabasePathProvider> _databasePathProvider;
        private Mock<IAppStateNotificationController> _notificationController;
        private Mock<IDialogService> _dialogService;
        private Mock<IAppInfoStorage> _appInfoStorage;
        private Mock<IUpdateInfoService> _updateInfoService;
        private Mock<IResolverProperties> _resolverProperties;
        private Mock<IAppOrientationService> _orientationService;
        private Mock<IPlatformInfo> _platformInfo;
        private Mock<IScreenInfo> _screenInfo;
        private Mock<IAppIniter> _appIniter;

        public WelcomeViewModelTests()
        {
            // Runs once for each fixture instance rather than before every test, because the
            // provider stays the same across tests.
            System.Reactive.Linq.ObservableExtensions.Init(_schedule, true);
        }

        [SetUp]
        public void Setup()
        {
            _navigationService = new Mock<IAppNavigationService>();
            _databasePathProvider = new Mock<IDatabasePathProvider>();
            _notificationController = new Mock<IAppStateNotificationController>();
            _dialogService = new Mock<IDialogService>();
            _appInfoStorage = new Mock<IAppInfoStorage>();
            _updateInfoService = new Mock<IUpdateInfoService>();
            _resolverProperties = new Mock<IResolverProperties>();
            _orientationService = new Mock<IAppOrientationService>();
            _platformInfo = new Mock<IPlatformInfo>();
            _screenInfo = new Mock<IScreenInfo>();
            _appIniter = new Mock<IAppIniter>();

            _orientationService.Setup(x => x.CurrentOrientation).Returns(ViewportOrientation.Portrait);
            // An empty stream completes at once, so no orientation changes reach the view model
            // during a test.
            _orientationService.Setup(x => x.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());

            // Zero sizes and a status bar height of 0, together with a pixel ratio of 1, give any
            // layout math in the view model fixed and neutral inputs.
            _screenInfo.Setup(x => x.ScaledClientSize).Returns(Microsoft.Maui.Graphics.Size.Zero);
            _screenInfo.Setup(x => x.ScaledSize).Returns(Microsoft.Maui.Graphics.Size.Zero);
            _screenInfo.Setup(x => x.StatusBarHeight).Returns(0);
            _screenInfo.Setup(x => x.PixelRatio).Returns(1);

            _platformInfo.Setup(x => x.IsTablet).Returns(false);
            _platformInfo.Setup(x => x.IsDroid).Returns(false);
            _platformInfo.Setup(x => x.IsSupportedEink).Returns(false);

            _container = new Mobile.IoC.DryIoc.DryIocAdapter();

            // Each constant registers the same mock object for every resolve, so verifying on the
            // mock sees the calls the view model makes.
            _container.RegisterConstant(_navigationService.Object);
            _container.RegisterConstant(_databasePathProvider.Object);
            _container.RegisterConstant(_notificationController.Object);
            _container.RegisterConstant(_dialogService.Object);
            _container.RegisterConstant(_appInfoStorage.Object);
            _container.RegisterConstant(_updateInfoService.Object);
            _container.RegisterConstant(_resolverProperties.Object);
            _container.RegisterConstant(_orientationService.Object);
            _container.RegisterConstant(_platformInfo.Object);
            _container.RegisterConstant(_screenInfo.Object);
            _container.RegisterConstant(_appIniter.Object);

            // Makes this container global, which the view model can depend on in addition to the
            // instance passed to its constructor.
            Mobile.IoC.IoCContainer.ConfigureContainer(_container);
        }

        [Test]
        public void Constructor_ParameterIsNull_ThrowsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => new WelcomeViewModel(null));
        }

        [Test]
        public void GoBackCommand_NoScreens_NoExecution()
        {
            // No screens are configured through the mocks, so the view model starts on screen 0.
            var viewModel = new WelcomeViewModel(_container);

            Assert.AreEqual(0, viewModel.CurrentScreenNumber);

            // Executing with a null parameter at screen 0 must leave the number at 0 and not let
            // it drop below zero.
            viewModel.GoBackCommand.Execute(null);

            Assert.AreEqual(0, viewModel.CurrentScreenNumber);
        }
    }
}
