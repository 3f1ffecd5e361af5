/*
 * Checks which reader modes MainReaderSettingsViewModel offers, depending on whether the platform
 * reports a supported e-ink device. Each test stubs IReaderSettings and passes it straight to the
 * view model constructor. It also sets IPlatformInfo.IsSupportedEink, which the view model reaches
 * through the DryIoc container built in Setup.
 */
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.ReaderSettings;
using Ralmetra.Viewer.Font;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.ReaderSettings
{
    [TestFixture]
    public class MainReaderSettingsViewModelTests
    {
        private Mock<IReaderSettings> _readerSettings;
        private Mock<IViewerFontSettings> _viewerFontSettings;
        private Mock<IPlatformInfo> _platformInfo;

        private IContainer _container;

        [SetUp]
        public void Setup()
        {
            _readerSettings = new Mock<IReaderSettings>();
            _viewerFontSettings = new Mock<IViewerFontSettings>();
            _platformInfo = new Mock<IPlatformInfo>();
            _container = new DryIocAdapter();
            // Each registration is a factory that returns the current test's mock object.
            // ConfigureContainer is called only after both are registered. Setup runs before every
            // test, so each test gets fresh mocks and a fresh container. IReaderSettings is not
            // registered here; the tests hand it to the constructor directly.
            _container.RegisterType<IViewerFontSettings>(() => _viewerFontSettings.Object);
            _container.RegisterType<IPlatformInfo>(() => _platformInfo.Object);
            _container.ConfigureContainer();
        }

        [Test]
        public void ReaderModes_WhenDeviceIsNotSupportedEink_ReturnsAllAvailableModes()
        {
            _readerSettings.SetupGet(x => x.Mode).Returns(ViewerMode.Day);
            _readerSettings.SetupGet(x => x.Brightness).Returns(Option.None<int>());
            _readerSettings.SetupGet(x => x.UseSystemBrightness).Returns(true);
            // These four reader properties are stubbed identically in both tests, so
            // IsSupportedEink is the only input that differs.
            _readerSettings.SetupGet(x => x.UseAppTheme).Returns(true);
            _platformInfo.SetupGet(x => x.IsSupportedEink).Returns(false);
            var viewModel = new MainReaderSettingsViewModel(_container, _readerSettings.Object);

            var modes = viewModel.ReaderModes.Select(mode => mode.ReaderMode);

            // AreEqual compares order as well as content, so the modes must come out as Day,
            // Night, Sepia in that sequence.
            CollectionAssert.AreEqual(new[]
            {
                ViewerMode.Day, ViewerMode.Night, ViewerMode.Sepia
            }, modes);
        }

        [Test]
        public void ReaderModes_WhenDeviceIsSupportedEink_ReturnsDayAndNightModes()
        {
            _readerSettings.SetupGet(x => x.Mode).Returns(ViewerMode.Day);
            _readerSettings.SetupGet(x => x.Brightness).Returns(Option.None<int>());
            _readerSettings.SetupGet(x => x.UseSystemBrightness).Returns(true);
            _readerSettings.SetupGet(x => x.UseAppTheme).Returns(true);
            _platformInfo.SetupGet(x => x.IsSupportedEink).Returns(true);
            var viewModel = new MainReaderSettingsViewModel(_container, _readerSettings.Object);

            var modes = viewModel.ReaderModes.Select(mode => mode.ReaderMode);

            // With e-ink support, Sepia is dropped while Day and Night keep their order.
            CollectionAssert.AreEqual(new[]
            {
                ViewerMode.Day, ViewerMode.Night
            }, modes);
        }
    }
}
