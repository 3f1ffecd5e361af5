/*
 * Checks that every RatingViewModel constructor guards its arguments against null. The container
 * is prepared before each test with mocked rating and review sync services.
 */
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Publication;
using Moq;
using Ralmetra.Mobile;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Shelf.Publication;
using Ralmetra.Mobile.Tests.Utils;
using NUnit.Framework;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews.SubMenus;

[TestFixture]
public class RatingViewModelTests
{
    [SetUp]
    public void Setup()
    {
        _ratingService = new();
        _model = new();
        _subMenuFlow = new();
        _reviewSyncService = new();
        _container = new DryIocAdapter();
        // Here the mocks are registered before the shared configuration call, which is the reverse
        // of the order in OptionListViewModelTests.
        _container.RegisterConstant(_ratingService.Object);
        _container.RegisterConstant(_reviewSyncService.Object);
        Ralmetra.Mobile.IoC.IoCContainer.ConfigureContainer(_container);
    }

    private Mock<IPublicationRatingService> _ratingService;
    private Mock<IPublicationModel> _model;
    private Mock<Ralmetra.Options.Publication.MainOptionsViews.ISubMenuFlow> _subMenuFlow;
    private Mock<IReviewSyncService> _reviewSyncService;
    private DryIocAdapter _container;

    [Test]
    public void VerifyThatRatingViewModelHasNullGuardsInConstructors()
    {
        // The type is passed instead of an instance, so the helper drives the constructors itself
        // and no arguments are built here.
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(RatingViewModel));
    }
}
