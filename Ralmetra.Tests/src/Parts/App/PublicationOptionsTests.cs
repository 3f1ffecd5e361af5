using System.Reactive.Linq;
using System.Threading;
using Mopups.Interfaces;
using Optional;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Comm;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Options.Publication;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Sharing;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// A book's options opened from the shelf of the app synced against the book service stand-in
/// (the bookshelf tests' set-up), for a user signed in with a Ralmetra account.
/// </summary>
public class PublicationOptionsTests
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);
    private readonly BookshelfTests _shelf = new();
    private const string ApiKeySetting = "RALMETRA_MOBILE_API_KEY";
    private IContainer _container;
    private string _apiKey;

    [SetUp]
    public void SetUp()
    {
        _shelf.SetUp();
        _container = IoCContainer.Instance;
        _container.Resolve<IRealmFactory>().UseRepository((ISettingsRepository s) =>
            s.AppConfig.SaveSignUpConfig("jan", "secret", s.AppConfig.DeviceIdOrDefault, Domain.PLAY, Option.None<string>()));
        // The address the resolver would store and the build's key (the reviews client is made from them).
        _apiKey = Environment.GetEnvironmentVariable(ApiKeySetting);
        Environment.SetEnvironmentVariable(ApiKeySetting, "review-key");
        var server = new Uri(Environment.GetEnvironmentVariable(AppConstants.ServerSetting)).Authority;
        _container.Resolve<IRealmFactory>().UseRepository((ISettingsRepository s) =>
            s.AppConfig.SaveServerConfig(new ServerConfig(server, server, DateTimeOffset.Now.AddDays(1))));
        _container.RegisterConstant(Mock.Of<IShareService>());
        _container.RegisterConstant(Mock.Of<IOnBoardingService>());
    }

    [TearDown]
    public void TearDown()
    {
        _container.Resolve<IPopupNavigation>().PopAllAsync(false).Wait();
        Environment.SetEnvironmentVariable(ApiKeySetting, _apiKey);
        _shelf.TearDown();
    }

    private IPublicationOptionsViewModel OpenOptions(IPublicationModel model)
    {
        var bookshelf = _container.Resolve<IBookshelfViewModel>();
        bookshelf.OnBecomeActive();
        bookshelf.ShowPublicationOptionsCommand.Execute(bookshelf.Publications.Single(p => p.PublicationRemoteId == model.PublicationRemoteId));
        var popups = _container.Resolve<IPopupNavigation>();
        Assert.IsTrue(SpinWait.SpinUntil(() => popups.PopupStack.OfType<PublicationOptionsView>().Any(), Patience));
        return (IPublicationOptionsViewModel)popups.PopupStack.OfType<PublicationOptionsView>().Single().BindingContext;
    }

    /// <summary>
    /// Rated and reviewed in the sheet's sub-menus, the review reaches the service (the sheet
    /// closes after it); the sheet opened again fetches it back.
    /// </summary>
    [Test]
    public void Review_StoredInTheOptionsSheet_IsFetchedBackFromTheServiceNextTime()
    {
        var bookshelf = _container.Resolve<IBookshelfViewModel>();
        bookshelf.OnBecomeActive();
        var model = bookshelf.Publications.First();
        var sheet = OpenOptions(model);

        var rating = sheet.MainOptions.SubMenus.OfType<IRatingViewModel>().Single();
        rating.Rating = 4;
        rating.SaveCommand.Execute(null);
        var review = sheet.MainOptions.SubMenus.OfType<IReviewViewModel>().Single();
        Assert.IsTrue(SpinWait.SpinUntil(() => review.ViewState.CanEdit, Patience));
        review.ReviewText = "Worth it";
        review.ActionCommand.Execute(null);

        var popups = _container.Resolve<IPopupNavigation>();
        Assert.IsTrue(SpinWait.SpinUntil(() => popups.PopupStack.Count == 0, Patience), review.ViewState.ErrorText.ValueOr(string.Empty));
        var fetched = OpenOptions(model).MainOptions.SubMenus.OfType<IReviewViewModel>().Single();
        Assert.IsTrue(SpinWait.SpinUntil(() => fetched.ViewState.CanEdit, Patience));
        Assert.AreEqual("Worth it", fetched.ReviewText);
    }

    /// <summary>"Mark as read" tapped on the sheet: the sheet follows the book and offers it no more.</summary>
    [Test]
    public void MarkAsRead_TappedOnTheSheet_IsOfferedNoMore()
    {
        var bookshelf = _container.Resolve<IBookshelfViewModel>();
        bookshelf.OnBecomeActive();
        OpenOptions(bookshelf.Publications.First());
        var sheet = _container.Resolve<IPopupNavigation>().PopupStack.OfType<PublicationOptionsView>().Single();
        Microsoft.Maui.Controls.Button MarkAsRead() => ((Microsoft.Maui.Controls.Layout)((Microsoft.Maui.Controls.ContentView)sheet.Content).Content)
            .Children.OfType<Microsoft.Maui.Controls.Button>().SingleOrDefault(b => b.Text == Mobile.Localization.StringResources.OptionsMarkAsRead);

        MarkAsRead().Command.Execute(MarkAsRead().CommandParameter);

        Assert.IsNull(MarkAsRead());
    }
}

/// <summary>
/// The review and sharing sub-menus' own rules, their collaborators mocked.
/// </summary>
public class PublicationOptionsRulesTests
{
    private Mock<IReviewSyncService> _reviews;
    private Mock<IShareService> _share;
    private Mock<ISubMenuFlow> _flow;
    private Mock<IPublicationModel> _model;
    private Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter _container;

    [SetUp]
    public void SetUp()
    {
        _reviews = new Mock<IReviewSyncService>();
        _share = new Mock<IShareService>();
        _flow = new Mock<ISubMenuFlow>();
        _model = new Mock<IPublicationModel>();
        Ralmetra.Core.Utils.Client.ImmediateScheduleProvider.Instance.Init(true);
        var settings = new Mock<ISettingsReader>();
        settings.Setup(s => s.GetSettings(It.IsAny<Func<IAppConfig, string>>())).Returns("shop.example");
        _container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        _container.RegisterConstant(settings.Object);
        _container.RegisterConstant(_reviews.Object);
        _container.RegisterConstant(_share.Object);
        _model.Setup(m => m.Publication).Returns(Mock.Of<Ralmetra.Mobile.Db.Publications.Models.IPublication>(p => p.RemoteId == 42));
        _model.Setup(m => m.Title).Returns("Title");
        _model.Setup(m => m.Author).Returns("Author");
    }

    [Test]
    public void AfterAFailedStore_TheReviewIsFetchedAgain_AndItsTextKept()
    {
        using var review = new ReviewViewModel(_container, _model.Object, _flow.Object);
        EventsHub.Publish(ReviewActionResult.Success(ReviewActionRequest.Fetch(42, Guid.NewGuid()), Option.None<Ralmetra.Core.Api3.Reviews.Models.Review>()));
        review.ReviewText = "Worth it";
        review.ActionCommand.Execute(null);
        EventsHub.Publish(ReviewActionResult.Error(ReviewActionRequest.Store(42, Guid.NewGuid(), "Worth it", Option.None<Guid>()), "refused"));

        Assert.AreEqual("refused", review.ViewState.ErrorText.ValueOr(string.Empty));
        review.ActionCommand.Execute(null);

        _reviews.Verify(r => r.StoreReview(42, "Worth it", Option.None<Guid>()), Times.Once);
        _reviews.Verify(r => r.FetchReviewForPublication(42), Times.Exactly(2));
        Assert.AreEqual("Worth it", review.ReviewText);
        _flow.Verify(f => f.NextSubMenu(It.IsAny<Ralmetra.Options.Publication.MainOptionsViews.SubMenu.PublicationSubMenuKind>()), Times.Never);
    }

    [Test]
    public void SharingToWhatsApp_SendsTheTitleAuthorAndCatalogueLink_AndMovesOn()
    {
        _share.Setup(s => s.CanShareToWhatsApp()).Returns(true);
        using var sharing = new SharingViewModel(_container, _model.Object, _flow.Object);

        CollectionAssert.AreEqual(new[] { ShareOptionKind.WhatsApp, ShareOptionKind.CopyLink, ShareOptionKind.More }, sharing.Options.Select(o => o.Kind));
        sharing.OptionSelectedCommand.Execute(sharing.Options.First());

        _share.Verify(s => s.ShareToWhatsApp("Title - Author https://shop.example/catalogue?ebookId=42"));
        _flow.Verify(f => f.NextSubMenu(Ralmetra.Options.Publication.MainOptionsViews.SubMenu.PublicationSubMenuKind.Share));
    }
}
