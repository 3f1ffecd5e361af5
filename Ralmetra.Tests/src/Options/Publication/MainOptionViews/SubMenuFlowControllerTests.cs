/*
 * Checks how SubMenuFlowController picks, orders and steps through the sub-menu view models for a
 * publication's options screen. Each test builds a DryIoc container holding mocked services and
 * view models, sets the user's sign-in, unlimited-access and connectivity state on the mocks, then
 * calls CreateSubMenus with a starting kind. The tests then compare the returned view models, or
 * the positions and successors given by IndexForSubMenu and HasNextSubMenu, with the order the
 * controller is expected to build. The last two tests subscribe to the global EventsHub and check
 * which event NextSubMenu publishes: the next kind, or a close request.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Events.Options.PublicationOptionEvents;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews
{
    [TestFixture]
    public class SubMenuFlowControllerTests 
    {
        /// <summary>
        /// Rebuilt in SetUp for every test, so registrations from one test never reach the next.
        /// </summary>
        private DryIocAdapter _container;
        private Mock<IConnectivity> _connectivity;
        private Mock<ISettingsReader> _settingsReader;
        private Mock<IRealmFactory> _realmFactory;
        private Mock<IOptionListViewModel> _optionListViewModel;
        private Mock<IRatingViewModel> _ratingViewModel;
        private Mock<IReviewViewModel> _reviewViewModel;
        private Mock<ISharingViewModel> _sharingViewModel;
        /// <summary>
        /// Shared singleton rather than a per-test mock, so SetUp re-initialises it at the start of
        /// each test.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private Mock<IAppConfig> _appConfig;

        /// <summary>
        /// Lets the settings reader mock answer GetSettings by running the caller's selector
        /// against the current app config mock, so whatever a test sets on _appConfig is what the
        /// controller reads.
        /// </summary>
        private bool ReadAppConfig(Func<IAppConfig, bool> selector)
        {
            return selector(_appConfig.Object);
        }
        /// <summary>
        /// SetUp makes GetCurrent return the _unlimitedInfo mock, so a test controls unlimited
        /// access by setting CanReadUnlimited on that one object.
        /// </summary>
        private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
        private Mock<IUnlimitedInfo> _unlimitedInfo;

        private bool ReadUnlimitedInfoRepository(Func<IUnlimitedInfoRepository, bool> action)
        {
            return action(_unlimitedInfoRepository.Object);
        }


        /// <summary>
        /// The project's standard registrations are added first; the mock instances are then
        /// registered as constants. The controller therefore resolves these exact objects, and that
        /// reference identity is what Assert.Contains relies on later.
        /// </summary>
        private void ConfigureContainer()
        {
            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant(_connectivity.Object);
            _container.RegisterConstant(_settingsReader.Object);
            _container.RegisterConstant(_realmFactory.Object);
            _container.RegisterConstant(_optionListViewModel.Object);
            _container.RegisterConstant(_ratingViewModel.Object);
            _container.RegisterConstant(_reviewViewModel.Object);
            _container.RegisterConstant(_sharingViewModel.Object);
        }

        [SetUp]
        public void SetUp()
        {
            // Runs before any mock or container is created, so the scheduler state is ready before
            // the controller is built.
            _schedule.Init(true);
            _appConfig = new Mock<IAppConfig>();
            _settingsReader = new Mock<ISettingsReader>();
            // The Returns overload passes the argument of each GetSettings call on to
            // ReadAppConfig, so the result is computed per call rather than fixed at setup time.
            _settingsReader.Setup(x => x.GetSettings(It.IsAny<Func<IAppConfig, bool>>())).Returns<Func<IAppConfig, bool>>(ReadAppConfig);
            _unlimitedInfo = new Mock<IUnlimitedInfo>();
            _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>();
            _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(_unlimitedInfo.Object);
            _realmFactory = new Mock<IRealmFactory>();
            _connectivity = new Mock<IConnectivity>();
            _optionListViewModel = new Mock<IOptionListViewModel>();
            _ratingViewModel = new Mock<IRatingViewModel>();
            _reviewViewModel = new Mock<IReviewViewModel>();
            _sharingViewModel = new Mock<ISharingViewModel>();
            // The container is created after all mocks exist, because ConfigureContainer reads
            // their Object properties.
            _container = new DryIocAdapter();
            ConfigureContainer();
        }

        [Test]
        public void Construction_ThrowsNRE_ContainerIsNull()
        {
            // The constructor rejects a null container immediately, before any sub-menu is built.
            Assert.Throws<ArgumentNullException>(() => new SubMenuFlowController(null));
        }

        [Test]
        public void CreateSubMenus_ThrowsNRE_ModelIsNull()
        {
            var sut = new SubMenuFlowController(_container);

            // A null publication model fails with ArgumentNullException even though the kind and
            // the string argument are valid.
            Assert.Throws<ArgumentNullException>(() => sut.CreateSubMenus(PublicationSubMenuKind.Main, null, string.Empty));
        }

        [Test]
        public void CreateSubMenus_ProvideMenuVMs_ForMainInitialKindAndRalmetraUserWithUnlimitedAccess()
        {
            // Each test gets a fresh model from CreateModel; only the flags set below differ
            // between cases.
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(true);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            // The controller is built after the mocks are configured, but flag values are read
            // through the mocks whenever the controller asks, so setup order here is not what
            // matters.
            var sut = new SubMenuFlowController(_container);

            var result = sut
                .CreateSubMenus(PublicationSubMenuKind.Main, model.Object, string.Empty)
                .ToList();

            // Signed in with unlimited access and online, a Main start yields all four view
            // models: option list, rating, review and sharing.
            Assert.Contains(_optionListViewModel.Object, result);
            Assert.Contains(_ratingViewModel.Object, result);
            Assert.Contains(_reviewViewModel.Object, result);
            Assert.Contains(_sharingViewModel.Object, result);
            // The count check ensures no extra or duplicate view model appears beyond the four
            // found above.
            Assert.AreEqual(4, result.Count);
        }

        [Test]
        public void CreateSubMenus_ProvideMenuVMs_MainInitialKindAndUserIsSignedOff()
        {
            // Both sign-in and unlimited access are switched off here, unlike the previous test.
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(false);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(false);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            var result = sut
                .CreateSubMenus(PublicationSubMenuKind.Main, model.Object, string.Empty)
                .ToList();

            Assert.Contains(_optionListViewModel.Object, result);
            Assert.Contains(_ratingViewModel.Object, result);
            Assert.Contains(_sharingViewModel.Object, result);
            // Compared with the signed-in Main case, only the review view model drops out, leaving
            // three.
            Assert.AreEqual(3, result.Count);
        }

        [Test]
        public void CreateSubMenus_ProvideMenuVMs_RateInitialKindAndRalmetraUserIsSignedOff()
        {
            // Starting from Rate rather than Main leaves out the option list view model, whatever
            // the user state.
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(false);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(false);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            var result = sut
                .CreateSubMenus(PublicationSubMenuKind.Rate, model.Object, string.Empty)
                .ToList();

            Assert.Contains(_ratingViewModel.Object, result);
            Assert.Contains(_sharingViewModel.Object, result);
            // Signed off, a Rate start leaves just rating and sharing.
            Assert.AreEqual(2, result.Count);
        }

        [Test]
        public void CreateSubMenus_ProvideMenuVMs_RateInitialKindAndRalmetraUserWithUnlimitedAccess()
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(true);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            var result = sut
                .CreateSubMenus(PublicationSubMenuKind.Rate, model.Object, string.Empty)
                .ToList();

            Assert.Contains(_ratingViewModel.Object, result);
            Assert.Contains(_sharingViewModel.Object, result);
            Assert.Contains(_reviewViewModel.Object, result);
            // Signed in, a Rate start adds review, giving rating, review and sharing.
            Assert.AreEqual(3, result.Count);
        }

        [Test]
        [TestCase(PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Share)]
        public void CreateSubMenus_ProvideNoMenuVMs_InitialKind(PublicationSubMenuKind kind)
        {
            // Review and Share are not valid starting kinds: even with every flag favourable, the
            // controller returns an empty sequence.
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(true);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            var result = sut
                .CreateSubMenus(kind, model.Object, string.Empty)
                .ToList();

            Assert.IsEmpty(result);
        }

        [Test]
        public void IndexForSubMenu_ThrowsOutOfRangeException_VMForSumMenuKindIsNotCreated()
        {
            var sut = new SubMenuFlowController(_container);

            // Before CreateSubMenus has run, the controller has no list of menus, so asking for
            // any kind's index throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => sut.IndexForSubMenu(PublicationSubMenuKind.Main));
        }

        /// <summary>
        /// The cases spell out the order the controller builds. A Main start gives Main, Share,
        /// Rate, Review when signed in, or Main, Share, Rate when not. A Rate start gives Rate,
        /// Review, Share when signed in, or Rate, Share when not. For example, Main signed-in puts
        /// Review at index 3. CanReadUnlimited is always true in these cases, so only sign-in
        /// changes between them.
        /// </summary>
        [Test]
        [TestCase(PublicationSubMenuKind.Main, true, 0, PublicationSubMenuKind.Main)]
        [TestCase(PublicationSubMenuKind.Main, true, 1, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Main, true, 2, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Main, true, 3, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Main, false, 0, PublicationSubMenuKind.Main)]
        [TestCase(PublicationSubMenuKind.Main, false, 1, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Main, false, 2, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Rate, true, 0, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Rate, true, 1, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Rate, true, 2, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Rate, false, 0, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Rate, false, 1, PublicationSubMenuKind.Share)]
        public void IndexForSubMenu_ProvideIndexVM_VmWereCreated(PublicationSubMenuKind initialKind, bool isSignedIn, int expectedIndex, PublicationSubMenuKind kind)
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(isSignedIn);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            // ToList enumerates the returned sequence in full before IndexForSubMenu is called, so
            // the controller's menu list is complete when queried.
            sut
                .CreateSubMenus(initialKind, model.Object, string.Empty)
                .ToList();

            Assert.AreEqual(expectedIndex, sut.IndexForSubMenu(kind));
        }

        /// <summary>
        /// Each case asks for a kind missing from the list built for that start. A Main start
        /// without sign-in has no Review, and a Rate start never contains Main. Both situations
        /// throw the same exception as an unbuilt list.
        /// </summary>
        [Test]
        [TestCase(PublicationSubMenuKind.Main, false, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Rate, true, PublicationSubMenuKind.Main)]
        [TestCase(PublicationSubMenuKind.Rate, false, PublicationSubMenuKind.Main)]
        [TestCase(PublicationSubMenuKind.Rate, false, PublicationSubMenuKind.Review)]
        public void IndexForSubMenu_ThrowsOutOfRangeException_VmWereCreated(PublicationSubMenuKind initialKind, bool isSignedIn, PublicationSubMenuKind kind)
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(isSignedIn);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            sut
                .CreateSubMenus(initialKind, model.Object, string.Empty)
                .ToList();

            // A kind absent from the created list is treated like an index out of range, not like
            // a position of -1.
            Assert.Throws<ArgumentOutOfRangeException>(() => sut.IndexForSubMenu(kind));
        }

        [Test]
        public void HasNextSubMenu_ThrowsOutOfRangeException_VMForSumMenuKindIsNotCreated()
        {
            var sut = new SubMenuFlowController(_container);

            Assert.Throws<ArgumentOutOfRangeException>(() => sut.HasNextSubMenu(PublicationSubMenuKind.Main));
        }

        /// <summary>
        /// Each case pairs a kind with the one after it in the built order. For example, a Rate
        /// start with sign-in gives Rate, Review, Share, so the kind after Review is Share.
        /// </summary>
        [Test]
        [TestCase(PublicationSubMenuKind.Main, true, PublicationSubMenuKind.Main, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Main, true, PublicationSubMenuKind.Share, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Main, true, PublicationSubMenuKind.Rate, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Main, false, PublicationSubMenuKind.Main, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Main, false, PublicationSubMenuKind.Share, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Rate, true, PublicationSubMenuKind.Rate, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Rate, true, PublicationSubMenuKind.Review, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Rate, false, PublicationSubMenuKind.Rate, PublicationSubMenuKind.Share)]
        public void HasNextSubMenu_ProvideNexSubMenu_VmWereCreated(PublicationSubMenuKind initialKind, bool isSignedIn, PublicationSubMenuKind kind, PublicationSubMenuKind next)
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(isSignedIn);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            sut
                .CreateSubMenus(initialKind, model.Object, string.Empty)
                .ToList();

            // ValueOrFailure unwraps the Option and fails the test if the controller returned
            // none.
            Assert.AreEqual(next, sut.HasNextSubMenu(kind).ValueOrFailure());
        }

        /// <summary>
        /// Each case names the last kind in its built list. Main signed in ends at Review, Main
        /// signed off ends at Rate, and a Rate start ends at Share with or without sign-in.
        /// </summary>
        [Test]
        [TestCase(PublicationSubMenuKind.Main, true, PublicationSubMenuKind.Review)]
        [TestCase(PublicationSubMenuKind.Main, false, PublicationSubMenuKind.Rate)]
        [TestCase(PublicationSubMenuKind.Rate, true, PublicationSubMenuKind.Share)]
        [TestCase(PublicationSubMenuKind.Rate, false, PublicationSubMenuKind.Share)]
        public void HasNextSubMenu_ReturnsNone_VmWereCreated(PublicationSubMenuKind initialKind, bool isSignedIn, PublicationSubMenuKind kind)
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(isSignedIn);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);
            
            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            sut
                .CreateSubMenus(initialKind, model.Object, string.Empty)
                .ToList();

            // For the last menu the result is an empty Option rather than an exception.
            Assert.IsFalse(sut.HasNextSubMenu(kind).HasValue);
        }

        [Test]
        public void NextSubMenu_PublishPublicationOptionsCloseRequest_ThereIsNoNextMenu()
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(true);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            sut
                .CreateSubMenus(PublicationSubMenuKind.Main, model.Object, string.Empty)
                .ToList();

            // The subscription is made before NextSubMenu runs, so the event published during that
            // call is observed. Take(1) ends the subscription after the first event.
            var wasPublished = false;
            EventsHub
                .EventsStream<PublicationOptionsCloseRequest>()
                .Take(1)
                .Subscribe(_ => wasPublished = true);

            // With a Main start and sign-in, Review is last in Main, Share, Rate, Review, so there
            // is no next menu and the controller asks for the options to close.
            sut.NextSubMenu(PublicationSubMenuKind.Review);

            Assert.IsTrue(wasPublished);
        }

        [Test]
        public void NextSubMenu_PublishNextSubMenuKind_ThereIsNextSubMenu()
        {
            var model = CreateModel();

            _appConfig
                .SetupGet(x => x.IsSignedInWithRalmetra)
                .Returns(true);

            _unlimitedInfo
                .Setup(x => x.CanReadUnlimited())
                .Returns(true);

            _connectivity
                .SetupGet(x => x.IsConnected)
                .Returns(true);

            var sut = new SubMenuFlowController(_container);

            sut
                .CreateSubMenus(PublicationSubMenuKind.Main, model.Object, string.Empty)
                .ToList();

            var wasPublished = false;
            // Take comes before Where, so only the first kind published after subscribing is
            // tested. If that first kind were not Review, the flag would stay false.
            EventsHub
                .EventsStream<PublicationSubMenuKind>()
                .Take(1)
                .Where(nextKind => nextKind == PublicationSubMenuKind.Review)
                .Subscribe(_ => wasPublished = true);

            // In the order Main, Share, Rate, Review, the kind after Rate is Review, so Review is
            // the kind expected on the hub.
            sut.NextSubMenu(PublicationSubMenuKind.Rate);

            Assert.IsTrue(wasPublished);
        }

        /// <summary>
        /// Builds a publication model mock that has every property the controller might read, so no
        /// sub-menu finds an unset value.
        /// </summary>
        private static Mock<IPublicationModel> CreateModel()
        {
            var model = new Mock<IPublicationModel>();
            var publication = new Mock<IPublication>();

            // The lambda runs on every read, so each access to LocalId returns a new Guid rather
            // than a fixed one.
            publication
                .SetupGet(x => x.LocalId)
                .Returns(() => Guid.NewGuid());

            // On the publication, CoverUrl is an Option that holds a value, while the model's own
            // CoverUrl below is a plain string.
            publication
                .SetupGet(x => x.CoverUrl)
                .Returns("coverUrl".Some());

            publication
                .SetupGet(x => x.RemoteId)
                .Returns(100L);

            model
                .SetupGet(x => x.Title)
                .Returns("title");

            model
                .SetupGet(x => x.Author)
                .Returns("author");

            model
                .SetupGet(x => x.Publication)
                .Returns(publication.Object);

            model
                .SetupGet(x => x.CoverUrl)
                .Returns("coverUrl");

            return model;
        }
    }
}
