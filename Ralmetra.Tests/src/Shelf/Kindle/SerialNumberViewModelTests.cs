/*
 * Tests for SerialNumberViewModel. SetUp creates new mocks and initialises the observable
 * extensions with an immediate schedule provider. It then installs a new DryIoc container globally
 * and registers the serial-number manager, navigation service and realm factory mocks for the view
 * model to resolve. The tests cover: a null-container guard, the initial view state, and rejection
 * of empty, malformed or wrong-length serial numbers with no activation request. They also cover
 * detection through the manager once SetPath has run, the SetPath argument check, and navigation
 * to the instructions view.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Events;
using Ralmetra.Events.Shelf;
using static Ralmetra.Events.Shelf.KindleEvents;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.SerialNumber;
using Ralmetra.Core.Utils.Client;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Prism.Mvvm;
using Prism.Navigation;

namespace Ralmetra.Tests.Shelf.Kindle
{
    [TestFixture]
    public class SerialNumberViewModelTests
    {
        /// <summary>
        /// This value is 16 characters long, and the invalid-length cases bracket it at 15 and 17.
        /// </summary>
        private const string SerialNumber = "G000K90572750E9K";
        private const string KindleRootPath = "content://com.android.externalstorage.documents/tree/386D-5281%3A";
        private const string SerialNumberFilePath = KindleRootPath + "/documents/file.dat";

        private IContainer _container = null!;
        private Mock<IKindleSerialNumberManager> _kindleSerialNumberManager = null!;
        private Mock<IAppNavigationService> _navigationService = null!;
        private Mock<IKindleRealmFactory> _kindleRealmFactory = null!;
        private Mock<IKindleSettingsRepository> _kindleSettingsRepository = null!;
        private Mock<IKindleConfig> _kindleConfig = null!;

        [SetUp]
        public void SetUp()
        {
            // The tests assert right after Execute with no waiting, so they depend on observable
            // work finishing before Execute returns.
            System.Reactive.Linq.ObservableExtensions.Init(ImmediateScheduleProvider.Instance, true);
            _container = new DryIocAdapter();

            _kindleSerialNumberManager = new Mock<IKindleSerialNumberManager>();
            _navigationService = new Mock<IAppNavigationService>();
            _kindleRealmFactory = new Mock<IKindleRealmFactory>();
            _kindleSettingsRepository = new Mock<IKindleSettingsRepository>();
            _kindleConfig = new Mock<IKindleConfig>();

            ConfigureContainer();
        }

        private void ConfigureContainer()
        {
            // The container is made global first and filled afterwards; because it is the same
            // instance, the registrations that follow are still visible through it.
            IoCContainer.ConfigureContainer(_container);

            // Each factory returns the mock's Object, so every resolve within a test yields the
            // same mock that the test configures and verifies.
            _container.RegisterType<IKindleSerialNumberManager>(() => _kindleSerialNumberManager.Object);
            _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
            _container.RegisterType<IKindleRealmFactory>(() => _kindleRealmFactory.Object);
        }

        [Test]
        public void Constructor_ThrowsArgumentNullException_WhenGivenContainerIsNull()
        {
            Assert.Throws<ArgumentNullException>(() => { new SerialNumberViewModel(null); });
        }

        [Test]
        public void Ctor_ShouldSetStepToExpectedValue_WhenViewModelWasCreated()
        {
            var sut = new SerialNumberViewModel(_container);
            Assert.AreEqual(KindleViewState.Default, sut.ViewState);
        }

        [TestCase("")]
        [TestCase(null)]
        public void ButtonClickCommand_ShouldSetErrorMessage_WhenSerialNumberIsNullOrEmpty(string serialNumber)
        {
            var sut = new SerialNumberViewModel(_container) { SerialNumber = serialNumber };

            var wasPublished = false;

            // The subscription is disposed when the block ends, so it cannot outlive the test; a
            // publish on the stream would mean the input passed validation.
            using (sut.ActivateDeviceRequestStream.Subscribe(_ => { wasPublished = true; }))
            {
                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.Multiple(() =>
                {
                    Assert.IsFalse(wasPublished);
                    Assert.IsTrue(sut.ErrorMessage.HasValue);
                });
            }
        }

        [TestCase("-")]
        [TestCase("Abcde-1234567890")]
        [TestCase("AbcDef-1234567890")]
        public void ButtonClickCommand_ShouldSetErrorMessage_WhenSerialNumberHasInvalidFormat(string serialNumber)
        {
            var sut = new SerialNumberViewModel(_container) { SerialNumber = serialNumber };

            var wasPublished = false;

            using (sut.ActivateDeviceRequestStream.Subscribe(_ => { wasPublished = true; }))
            {
                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.Multiple(() =>
                {
                    Assert.IsFalse(wasPublished);
                    Assert.IsTrue(sut.ErrorMessage.HasValue);
                });
            }
        }

        /// <summary>
        /// "A" has length 1, the second case 15 and the third 17, so each misses the valid length
        /// of 16.
        /// </summary>
        [TestCase("A")]
        [TestCase("Abcdef123456789")]
        [TestCase("Abcdefg1234567890")]
        public void ButtonClickCommand_ShouldSetErrorMessage_WhenSerialNumberHasInvalidLength(string serialNumber)
        {
            var sut = new SerialNumberViewModel(_container) { SerialNumber = serialNumber };

            var wasPublished = false;

            using (sut.ActivateDeviceRequestStream.Subscribe(_ => { wasPublished = true; }))
            {
                sut.ButtonClickCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.Multiple(() =>
                {
                    Assert.IsFalse(wasPublished);
                    Assert.IsTrue(sut.ErrorMessage.HasValue);
                });
            }
        }


        [Test]
        public void DetectSerialNumberCommand_ShouldSetSerialNumber_WhenItWasFounded()
        {
            // File reading yields nothing, so SetPath finds no serial number, and the value
            // asserted later can only come from DetectSerialNumber.
            _kindleSerialNumberManager.Setup(x => x.ReadSerialNumberFromFile(It.IsAny<string>()))
                .Returns(Option.None<KindleDeviceInfo>());

            // Task.FromResult gives an already completed task, so the detected value is available
            // as soon as the command runs.
            _kindleSerialNumberManager.Setup(x => x.DetectSerialNumber())
                .Returns(Task.FromResult(Option.Some(SerialNumber)));
            
            var sut = new SerialNumberViewModel(_container);
            // SetPath runs before the detect command in each detection test.
            sut.SetPath(KindleRootPath);

            sut.DetectSerialNumberCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.AreEqual(SerialNumber, sut.SerialNumber);
        }

        [Test]
        public void DetectSerialNumberCommand_ShouldShowErrorView_WhenSerialNumberWasNotDetected()
        {
            _kindleSerialNumberManager.Setup(x => x.ReadSerialNumberFromFile(It.IsAny<string>()))
                .Returns(Option.None<KindleDeviceInfo>());

            // With neither the file nor detection producing a serial number, the view model is
            // left with nothing to show but an error.
            _kindleSerialNumberManager.Setup(x => x.DetectSerialNumber())
                .Returns(Task.FromResult(Option.None<string>()));
            
            var sut = new SerialNumberViewModel(_container);
            sut.SetPath(KindleRootPath);
            
            sut.DetectSerialNumberCommand.Execute(CreateEmptyActionButtonInfo());

            Assert.IsTrue(sut.ViewState.ShowError);
        }

        [Test]
        public void DetectSerialNumberCommand_ShouldPublishCreatorErrorOccured_WhenSerialNumberWasNotDetected()
        {
            _kindleSerialNumberManager.Setup(x => x.ReadSerialNumberFromFile(It.IsAny<string>()))
                .Returns(Option.None<KindleDeviceInfo>());

            _kindleSerialNumberManager.Setup(x => x.DetectSerialNumber())
                .Returns(Task.FromResult(Option.None<string>()));

            var wasPublished = false;

            // EventsHub is global, so the subscription is made before the view model exists to
            // catch a publish during construction or SetPath too. It is disposed afterwards so the
            // handler does not stay on the hub.
            using (EventsHub.EventsStream<CreatorErrorOccured>().Subscribe(_ => { wasPublished = true; }))
            {
                var sut = new SerialNumberViewModel(_container);
                sut.SetPath(KindleRootPath);

                sut.DetectSerialNumberCommand.Execute(CreateEmptyActionButtonInfo());

                Assert.IsTrue(wasPublished);
            }
        }

        [Test]
        public void SetPath_WhenPathIsNullOrEmpty_ThrowsArgumentException([Values("", null)] string path)
        {
            // Construction is inside the lambda too, but another test shows the constructor
            // succeeds with a valid container, so the exception is attributed to SetPath.
            Assert.Throws<ArgumentException>(() =>
            {
                var sut = new SerialNumberViewModel(_container);
                sut.SetPath(path);
            });
        }

        [Test]
        public void SetPath_ShouldNotPublishEvent_WhenSerialNumberWasNotDetectedFromFile()
        {
            _kindleSerialNumberManager.Setup(x => x.ReadSerialNumberFromFile(It.IsAny<string>()))
                .Returns(Option.None<KindleDeviceInfo>());
            
            // Setting a valid serial number first means that a publish, had one happened, could
            // not be put down to an empty or invalid field.
            var sut = new SerialNumberViewModel(_container) { SerialNumber = SerialNumber };

            var wasPublished = false;

            using (sut.ActivateDeviceRequestStream.Subscribe(_ => { wasPublished = true; }))
            {
                sut.SetPath(KindleRootPath);

                Assert.IsFalse(wasPublished);
            }
        }

        [Test]
        public void ShowInstructionsCommand_ShouldNavigateToBrowserViewBottom()
        {
            // The setup makes navigation to "BrowserViewBottom" return an observable holding a
            // successful Unit result; arguments other than the key are ignored.
            _navigationService.Setup(x => x.NavigateTo("BrowserViewBottom", It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()))
                              .Returns(Observable.Return(Option.Some<Unit, Exception>(Unit.Default)));
            
            new SerialNumberViewModel(_container).ShowInstructionsCommand.Execute(CreateEmptyActionButtonInfo());
            
            // Times.Once fails if the command navigates to this key zero times or more than once.
            _navigationService.Verify(x => x.NavigateTo("BrowserViewBottom", It.IsAny<INavigationParameters>(), It.IsAny<bool>(), It.IsAny<bool>()), Times.Once);
        }
        
        /// <summary>
        /// The commands take an IActionButtonInfo; this mock has PublishClickedEvent set up so the
        /// commands can call it without a real button.
        /// </summary>
        private static IActionButtonInfo CreateEmptyActionButtonInfo()
        {
            var mock = new Mock<IActionButtonInfo>();
            mock.Setup(x => x.PublishClickedEvent());

            return mock.Object;
        }
    }
}
