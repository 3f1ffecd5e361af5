/*
 * Tests OptionListViewModel against a DryIoc container whose publication-related services are Moq
 * mocks. The container and mocks are rebuilt before every test, so no setup carries over. Each
 * test stubs the mocked publication's members and builds the view model from the container and
 * publication model. It then either reads the view model's Kind, or finds an option by its kind,
 * runs that option's command and watches the static EventsHub stream for the event the command
 * should publish.
 */
using Ralmetra;
using Ralmetra.Events.Options;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Options;
using Ralmetra.Publication;
using NUnit.Framework;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Moq;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews.SubMenus
{
    /// <summary>
    /// NUnit runs Setup before each test, so every field below holds new objects per test.
    /// </summary>
    [TestFixture]
    public class OptionListViewModelTests
    {
        [SetUp]
        public void Setup()
        {
            // The event tests check a flag right after Execute without waiting, so they pass only
            // when the publish is observed before Execute returns.
            _schedule.Init(true);

            _publication = new Mock<IPublication>();
            _publicationModel = new Mock<IPublicationModel>();
            // The view model gets the model, not the publication, so the model's Publication
            // getter must return the mock that each test configures.
            _publicationModel.Setup(x => x.Publication).Returns(_publication.Object);

            _ratingService = new Mock<IPublicationRatingService>();
            // This mock gets no setups, so under Moq's default loose behaviour its members return
            // default values.
            _metaService = new();
            _removeFileWorkflow = new Mock<IRemoveFileWorkflow>();
            _revertActionHandler = new Mock<IRevertActionHandler>();
            _trashWorkflow = new Mock<ITrashWorkflow>();
            _mainScreenTabsController = new Mock<IMainScreenTabsController>();

            _container = new DryIocAdapter();

            // Must run after every mock is created, because registration reads each mock's Object.
            ConfigureContainer();
        }

        /// <summary>
        /// This static instance is shared across tests instead of being recreated in Setup.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private DryIocAdapter _container;
        private Mock<IPublicationRatingService> _ratingService;
        private Mock<IPublicationMetaService> _metaService;
        private Mock<IRemoveFileWorkflow> _removeFileWorkflow;
        private Mock<IRevertActionHandler> _revertActionHandler;
        private Mock<ITrashWorkflow> _trashWorkflow;
        private Mock<IPublicationModel> _publicationModel;
        private Mock<IPublication> _publication;
        private Mock<IMainScreenTabsController> _mainScreenTabsController;

        private void ConfigureContainer()
        {
            // The application's registrations are applied first, then each mock instance is
            // registered as a constant in the same container.
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant(_ratingService.Object);
            _container.RegisterConstant(_metaService.Object);
            _container.RegisterConstant(_removeFileWorkflow.Object);
            _container.RegisterConstant(_revertActionHandler.Object);
            _container.RegisterConstant(_trashWorkflow.Object);
            _container.RegisterConstant(_mainScreenTabsController.Object);
        }

        [Test]
        public void Creation_SetsSubMenuKind()
        {
            // These stubs let construction finish; the test asserts on Kind alone.
            _publication.SetupGet(x => x.Title).Returns("title");
            _publication.SetupGet(x => x.Author).Returns("author");
            _publication.SetupGet(x => x.LocalId).Returns(Guid.Empty);
            _publication.SetupGet(x => x.EndDate).Returns(Optional.Option.None<DateTimeOffset>());
            _publication.SetupGet(x => x.IsManual).Returns(false);
            _publication.SetupGet(x => x.IsLocalOnly).Returns(false);
            _publication.Setup(x => x.CanBeShared()).Returns(false);
            _publication.Setup(x => x.CanRemoveFiles()).Returns(false);
            _publication.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.NoLicense);
            _publication.SetupGet(x => x.IsTrashed).Returns(true);

            // It.IsAny matches any id, so the stubbed LocalId does not change this answer.
            _ratingService.Setup(x => x.CanBeRated(It.IsAny<Guid>()))
                .Returns(false);

            var viewModel = new OptionListViewModel(_container, _publicationModel.Object);

            // Main is expected for the initial list, although the publication reports itself as
            // trashed and not rateable.
            Assert.AreEqual(PublicationSubMenuKind.Main, viewModel.Kind);
        }

        [Test]
        public void RateCommand_PublishedRateSubMenu_CommandExecuted()
        {
            _publication.SetupGet(x => x.Title).Returns("title");
            _publication.SetupGet(x => x.Author).Returns("author");
            _publication.SetupGet(x => x.LocalId).Returns(Guid.Empty);
            // Unlike the creation test, Rating is stubbed here as an empty option, and CanBeRated
            // below returns true.
            _publication.SetupGet(x => x.Rating).Returns(Optional.Option.None<int>());
            _publication.SetupGet(x => x.EndDate).Returns(Optional.Option.None<DateTimeOffset>());
            _publication.SetupGet(x => x.IsManual).Returns(false);
            _publication.SetupGet(x => x.IsLocalOnly).Returns(false);
            _publication.Setup(x => x.CanBeShared()).Returns(false);
            _publication.Setup(x => x.CanRemoveFiles()).Returns(false);
            _publication.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.NoLicense);
            _publication.SetupGet(x => x.IsTrashed).Returns(true);

            _ratingService.Setup(x => x.CanBeRated(It.IsAny<Guid>()))
                .Returns(true);

            // Below, the Rate option is looked up by kind. First throws if no option has that
            // kind, which fails the test before the assertion, and the cast gives access to
            // Command.
            var viewModel = new OptionListViewModel(_container, _publicationModel.Object);

            var wasPublished = false;
            // The subscription is made after construction, so it catches only events the command
            // raises. The filter skips other kinds, and Take(1) ends the subscription after the
            // first Rate event.
            EventsHub.EventsStream<PublicationSubMenuKind>()
                .Where(kind => kind == PublicationSubMenuKind.Rate)
                .Take(1)
                .Subscribe(_ => wasPublished = true);

            ((IMenuOptionViewModel)viewModel.Options
                .First(o => o.Kind == MenuOptionKind.Rate))
                .Command
                .Execute(null);
            // The flag is set only inside the subscription, so this checks that the Rate kind
            // reached the hub during Execute.
            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void ShowCollection_PublishedSelectCollectionRequest_CommandExecuted()
        {
            _publication.SetupGet(x => x.Title).Returns("title");
            _publication.SetupGet(x => x.Author).Returns("author");
            _publication.SetupGet(x => x.LocalId).Returns(Guid.Empty);
            _publication.SetupGet(x => x.Rating).Returns(Optional.Option.None<int>());
            _publication.SetupGet(x => x.EndDate).Returns(Optional.Option.None<DateTimeOffset>());
            _publication.SetupGet(x => x.IsManual).Returns(false);
            _publication.SetupGet(x => x.IsLocalOnly).Returns(false);
            _publication.Setup(x => x.CanBeShared()).Returns(false);
            _publication.Setup(x => x.CanRemoveFiles()).Returns(false);
            _publication.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.NoLicense);
            _publication.SetupGet(x => x.IsTrashed).Returns(true);

            _ratingService.Setup(x => x.CanBeRated(It.IsAny<Guid>()))
                .Returns(true);

            var viewModel = new OptionListViewModel(_container, _publicationModel.Object);

            var wasPublished = false;
            // This listens for the request type itself, so no filter is needed: any
            // SelectCollectionRequest sets the flag.
            EventsHub.EventsStream<PublicationOptionEvents.SelectCollectionRequest>()
                .Take(1)
                .Subscribe(_ => wasPublished = true);

            ((IMenuOptionViewModel)viewModel.Options
                .First(o => o.Kind == MenuOptionKind.Collection))
                .Command
                .Execute(null);
            // The request's payload is not inspected; only its arrival is.
            Assert.IsTrue(wasPublished);
        }
    }
}
