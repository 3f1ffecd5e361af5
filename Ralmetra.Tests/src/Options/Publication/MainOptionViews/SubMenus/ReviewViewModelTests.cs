/*
 * These tests cover ReviewViewModel using Moq mocks and NUnit. They check the constructor's
 * argument guards and the starting ViewState. They check how ViewState and ReviewText react to
 * ReviewActionResult messages published through the static EventsHub. They check that
 * ActionCommand asks for the review again after a failure and that Dispose stops reactions to
 * later results. Each test builds the view model from the same six arguments, stubs
 * OrientationStream with an empty observable and asserts right after the publish or command, so
 * results are expected to take effect during that call.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using Ralmetra.Shelf.Publication;
using Moq;
using NUnit.Framework;
using Optional.Unsafe;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.UI;
using System.Reactive.Linq;
using Ralmetra.Core.Api3.Reviews.Models;
using Optional;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using System.Reactive;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews.SubMenus;

/// <summary>
/// Mock fields are shared by all tests, and each test that builds a working view model disposes it,
/// either with using or with an explicit Dispose call. Without that, its EventsHub subscription
/// could still react when later tests publish results.
/// </summary>
[TestFixture]
public class ReviewViewModelTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private const string Author = "author";
    private const string Title = "_title";
    /// <summary>
    /// The publication id carried by every published request, and the id ActionCommand is verified
    /// to pass to FetchReviewForPublication. This int is widened to long when matched there.
    /// </summary>
    private readonly int _remoteId = 42;
    /// <summary>
    /// Expected as ViewState.UserName once the view model is created.
    /// </summary>
    private readonly string _userName = "name";

    private DryIocAdapter _container;
    private Mock<IReviewSyncService> _reviewSyncService;
    private Mock<ISubMenuFlow> _subMenuFlow;
    private Mock<ISettingsReader> _settingsReader;
    private Mock<IPublicationModel> _model;
    private Mock<IPublication> _publication;
    private Mock<IAppConfig> _appConfig;
    private Mock<IAppOrientationService> _appOrientationService;

    /// <summary>
    /// Each of the five reference arguments is nulled in turn while the rest stay valid. fromView
    /// stays as nameof(PublicationOptionsView), the non-empty string "PublicationOptionsView", so
    /// only the nulled argument can trigger the throw.
    /// </summary>
    [Test]
    public void Creation_ThrowsANE_AnyParameterIsNull()
    {
        Assert.Throws<ArgumentNullException>(() =>
            new ReviewViewModel(
                null!,
                _reviewSyncService.Object,
                _subMenuFlow.Object,
                nameof(PublicationOptionsView),
                _model.Object,
                _appOrientationService.Object)
        );

        Assert.Throws<ArgumentNullException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                null!,
                _subMenuFlow.Object,
                nameof(PublicationOptionsView),
                _model.Object,
                _appOrientationService.Object)
        );

        Assert.Throws<ArgumentNullException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                _reviewSyncService.Object,
                null!,
                nameof(PublicationOptionsView),
                _model.Object,
                _appOrientationService.Object)
        );

        Assert.Throws<ArgumentNullException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                _reviewSyncService.Object,
                _subMenuFlow.Object,
                nameof(PublicationOptionsView),
                null!,
                _appOrientationService.Object)
        );

        Assert.Throws<ArgumentNullException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                _reviewSyncService.Object,
                _subMenuFlow.Object,
                nameof(PublicationOptionsView),
                _model.Object,
                null!)
        );
    }

    /// <summary>
    /// NUnit's Assert.Throws demands the exact exception type. So a null or empty fromView must
    /// raise ArgumentException itself, not its subclass ArgumentNullException that the other null
    /// arguments raise.
    /// </summary>
    [Test]
    public void Creation_ThrowsAE_WhenFromViewParameterIsNullOrEmpty()
    {
        Assert.Throws<ArgumentException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                _reviewSyncService.Object,
                _subMenuFlow.Object,
                string.Empty,
                _model.Object,
                _appOrientationService.Object)
        );

        Assert.Throws<ArgumentException>(() =>
            new ReviewViewModel(
                _settingsReader.Object,
                _reviewSyncService.Object,
                _subMenuFlow.Object,
                null!,
                _model.Object,
                _appOrientationService.Object)
        );
    }

    [Test]
    public void Creation_ProvidesInitialViewState()
    {
        // Observable.Empty completes without emitting, so the view model never receives an
        // orientation value in these tests.
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);

        // Before any result arrives, the state describes a pending fetch. ActionInProgress is
        // true, CanInvokeAction and CanEdit are false, CanSkip stays true, ActionText is empty and
        // ErrorText is None.
        Assert.AreEqual(_userName, viewModel.ViewState.UserName);
        Assert.IsTrue(viewModel.ViewState.ActionInProgress);
        Assert.IsFalse(viewModel.ViewState.CanInvokeAction);
        Assert.IsTrue(viewModel.ViewState.CanSkip);
        Assert.IsFalse(viewModel.ViewState.CanEdit);
        Assert.IsEmpty(viewModel.ViewState.ActionText);
        Assert.IsFalse(viewModel.ViewState.ErrorText.HasValue);
        viewModel.Dispose();
    }

    [Test]
    public void Creation_ViewStateChanges_ReviewTextIsChanged()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);

        var wasChanged = false;
        // Take(1) ends the subscription after the first emission, so the flag only records whether
        // ViewState changed at least once after this point.
        viewModel.ObserveForChange(vm => vm.ViewState).Take(1).Subscribe(_ => wasChanged = true);

        // Setting ReviewText alone, with no sync result, is expected to produce a new ViewState.
        viewModel.ReviewText = "review";

        Assert.IsTrue(wasChanged);
    }

    [Test]
    public void ReviewActionResult_ViewStateChanges_WhenPublished()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        var wasChanged = false;
        viewModel.ObserveForChange(vm => vm.ViewState).Take(1).Subscribe(_ => wasChanged = true);
        var errorMessage = "error";

        // The request carries _remoteId and a freshly made Guid that the view model never issued.
        // The test still expects the error to change ViewState.
        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                errorMessage));

        Assert.IsTrue(wasChanged);
    }

    [Test]
    public void ReviewActionResult_ViewStateChanges_WhenPublishedErrorForFetch()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        var errorMessage = "error";

        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                errorMessage));

        // A failed fetch stops the progress state and shows the message. It keeps editing off but
        // enables the action, which the ActionCommand tests below rely on to retry.
        Assert.AreEqual(errorMessage, viewModel.ViewState.ErrorText.ValueOrFailure());
        Assert.IsFalse(viewModel.ViewState.ActionInProgress);
        Assert.IsFalse(viewModel.ViewState.CanEdit);
        Assert.IsTrue(viewModel.ViewState.CanSkip);
        Assert.IsTrue(viewModel.ViewState.CanInvokeAction);
    }

    [Test]
    public void ReviewActionResult_ViewStateChanges_WhenPublishedSuccessForFetch()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        var reviewId = Guid.NewGuid();
        var reviewText = "review";

        // Success wraps the fetched Review in Some. The view model is expected to copy its text
        // into ReviewText and to enable editing, with no error shown.
        EventsHub.Publish(
            ReviewActionResult.Success(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                new Review(reviewId, reviewText).Some()));

        Assert.AreEqual(reviewText, viewModel.ReviewText);
        Assert.IsFalse(viewModel.ViewState.ErrorText.HasValue);
        Assert.IsFalse(viewModel.ViewState.ActionInProgress);
        Assert.IsTrue(viewModel.ViewState.CanEdit);
        Assert.IsTrue(viewModel.ViewState.CanSkip);
        Assert.IsTrue(viewModel.ViewState.CanInvokeAction);
    }

    [Test]
    public void ReviewActionResult_ViewStateChanges_WhenPublishedErrorForStore()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        var reviewText = "review";
        var errorMessage = "error";

        // A failed Store request with no existing review id, Option.None<Guid>, is expected to
        // give the same flags as a failed fetch.
        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Store(_remoteId, Guid.NewGuid(), reviewText, Option.None<Guid>()),
                errorMessage));

        Assert.AreEqual(errorMessage, viewModel.ViewState.ErrorText.ValueOrFailure());
        Assert.IsFalse(viewModel.ViewState.ActionInProgress);
        Assert.IsFalse(viewModel.ViewState.CanEdit);
        Assert.IsTrue(viewModel.ViewState.CanSkip);
        Assert.IsTrue(viewModel.ViewState.CanInvokeAction);
    }

    [Test]
    public void ActionCommand_PublishesNewViewState_ActionNotInProgress()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        var errorMessage = "error";
        // The fetch error first puts the view model into the retryable state. The flag
        // subscription is made afterwards, so it only catches the change caused by the command.
        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                errorMessage));
        var wasChanged = false;
        viewModel.ObserveForChange(vm => vm.ViewState).Take(1).Subscribe(_ => wasChanged = true);
        // Passing the method group Guid.NewGuid makes every call return a new Guid. It.IsAny<long>
        // accepts whatever id the view model sends.
        _reviewSyncService.Setup(x => x.FetchReviewForPublication(It.IsAny<long>())).Returns(Guid.NewGuid);

        viewModel.ActionCommand.Execute();

        Assert.IsTrue(wasChanged);
    }

    [Test]
    public void ActionCommand_FetchesReview_UntilFetchIsSuccess()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        using var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        const string ErrorMessage = "error";
        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                ErrorMessage));
        _reviewSyncService.Setup(x => x.FetchReviewForPublication(It.IsAny<long>())).Returns(Guid.NewGuid);

        viewModel.ActionCommand.Execute();

        // Verify passes if at least one call received 42, widened from int to long. This shows the
        // retry uses the publication's remote id.
        _reviewSyncService.Verify(x => x.FetchReviewForPublication(_remoteId));
    }

    [Test]
    public void Dispose_ClearSubscriptionToReviewActionResult()
    {
        _appOrientationService.SetupGet(service => service.OrientationStream).Returns(Observable.Empty<ViewportOrientation>());
        var viewModel = new ReviewViewModel(
            _settingsReader.Object,
            _reviewSyncService.Object,
            _subMenuFlow.Object,
            nameof(PublicationOptionsView),
            _model.Object,
            _appOrientationService.Object);
        // The view model is disposed before the observer is attached and before the result is
        // published.
        viewModel.Dispose();

        var wasChanged = false;
        viewModel.ObserveForChange(vm => vm.ViewState).Take(1).Subscribe(_ => wasChanged = true);
        var errorMessage = "error";

        EventsHub.Publish(
            ReviewActionResult.Error(
                ReviewActionRequest.Fetch(_remoteId, Guid.NewGuid()),
                errorMessage));

        // No ViewState change after publishing means the disposed view model no longer handles
        // EventsHub results.
        Assert.IsFalse(wasChanged);
    }

    /// <summary>
    /// Applies the given selector to the _appConfig mock's object and returns the
    /// Option&lt;string&gt; it yields.
    /// </summary>
    private Option<string> GetValue (Func<IAppConfig, Option<string>> selector) => selector.Invoke(_appConfig.Object);
}
