/*
 * Creates, before each test, strict Moq mocks of the audio download, publication download and GSM
 * permission services. It registers their objects as constants in a fresh DryIoc-backed container.
 * The app's IoC configuration is run on that container before the mocks are added.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers
{
    [TestFixture]
    public class AllowDownloadOnGsmSettingChangedHandlerTests
    {
        private Mock<IAudioDownloadService> _audioDownloadService;
        private Mock<IPublicationDownloadService> _publicationDownloadService;
        private Mock<IGsmPermissionService> _gsmPermissionService;
        private IContainer _container;
        /// <summary>
        /// One provider instance is shared by every test in the fixture, and Setup calls Init on it
        /// before any mock or container is built.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        [SetUp]
        public void Setup()
        {
            _schedule.Init();

            // Strict mocks throw on any call that has no setup. SetupAllProperties still lets each
            // property be set and read back, so a test only has to set up the methods it expects.
            _audioDownloadService = new Mock<IAudioDownloadService>(MockBehavior.Strict);
            _audioDownloadService.SetupAllProperties();

            _publicationDownloadService = new Mock<IPublicationDownloadService>(MockBehavior.Strict);
            _publicationDownloadService.SetupAllProperties();

            _gsmPermissionService = new Mock<IGsmPermissionService>(MockBehavior.Strict);
            _gsmPermissionService.SetupAllProperties();

            //Create DryIoc container and register dependencies
            _container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(_container);
            // RegisterConstant hands the container this one mock object, so a test can set up or
            // verify the same instance the container gives out.
            _container.RegisterConstant(_audioDownloadService.Object);
            _container.RegisterConstant(_publicationDownloadService.Object);
            _container.RegisterConstant(_gsmPermissionService.Object);
        }
    }
}
