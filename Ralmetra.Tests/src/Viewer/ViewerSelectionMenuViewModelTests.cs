/*
 * Tests ViewerSelectionMenuViewModel: every constructor must guard its arguments against null, and
 * HasMulticolorSupport must follow the platform's e-ink flag. The property is true when
 * IsSupportedEink is false and false when it is true. Both property tests build the view model
 * from the same eight mocked dependencies and change only that flag.
 */
using System;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Mobile.UI;
using Ralmetra.TextFragment;
using Ralmetra.Viewer;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.Viewer
{
    [TestFixture]
    public class ViewerSelectionMenuViewModelTests
    {
        private Mock<IClipboardService> _clipboardService = null!;
        private Mock<INativeDialogService> _dialogService = null!;
        private Mock<ITextFragmentService> _textFragmentService = null!;
        private Mock<IViewerViewModel> _viewer = null!;
        private Mock<ISettingsReader> _settingsReader = null!;
        private Mock<ISettingsWriter> _settingsWriter = null!;
        private Mock<ISettingsRepository> _settingsRepository = null!;
        private Mock<IReaderSettings> _readerSettings = null!;
        private Mock<IRealmFactory> _realmFactory = null!;
        private Mock<IPlatformInfo> _platformInfo = null!;
        
        private IContainer _container = null!;
        private Realm _inMemoryRealm = null!;

        [TearDown]
        public void TearDown()
        {
            _inMemoryRealm.Dispose();
        }

        [Test]
        public void VerifyThatViewerSelectionMenuViewModelHasNullGuards()
        {
            // The helper covers every constructor of the view model, not only the eight-argument
            // one used below.
            NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(ViewerSelectionMenuViewModel));
        }
 
        [Test]
        public void HasMulticolorSupport_ShouldReturnTrue_WhenDeviceIsNotSupportedEinkDevice()
        {
            // Only IsSupportedEink is set up; the other dependencies are passed as they are, so
            // the property is expected to depend on this flag alone.
            _platformInfo.Setup(x => x.IsSupportedEink)
                .Returns(false);
            
            // The arguments go in the order viewer, realm factory, clipboard, dialog, text
            // fragment, settings reader, settings writer, platform info.
            var viewModel = new ViewerSelectionMenuViewModel(_viewer.Object, _realmFactory.Object, _clipboardService.Object, _dialogService.Object, _textFragmentService.Object, _settingsReader.Object, _settingsWriter.Object, _platformInfo.Object);
            
            //Assert
            Assert.IsTrue(viewModel.HasMulticolorSupport);
        }
        
        [Test]
        public void HasNoMulticolorSupport_ShouldReturnTrue_WhenDeviceIsSupportedEinkDevice()
        {
            // Here IsSupportedEink is true, so the view model must report no multicolor support
            // and the assertion is IsFalse.
            _platformInfo.Setup(x => x.IsSupportedEink)
                .Returns(true);
            
            var viewModel = new ViewerSelectionMenuViewModel(_viewer.Object, _realmFactory.Object, _clipboardService.Object, _dialogService.Object, _textFragmentService.Object, _settingsReader.Object, _settingsWriter.Object, _platformInfo.Object);
            
            //Assert
            Assert.IsFalse(viewModel.HasMulticolorSupport);
        }
    }
}
