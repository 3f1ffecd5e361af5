using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Shelf.Publication;
using Optional;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;

/// <summary>
/// The review sub-menu of a title: the user's review of it is fetched from the reviews service as
/// the sub-menu is made; once fetched it can be edited and stored (the service sends it with the
/// title's rating), and a stored review moves on to the next sub-menu, as skipping does without
/// storing. A failed fetch or store shows its message and offers to fetch again. The results
/// come as ReviewActionResult events for the title's remote id.
/// </summary>
public class ReviewViewModel : BindableBase, IReviewViewModel
{
    private readonly ISubMenuFlow _subMenuFlow;
    private readonly IReviewSyncService _reviewSyncService;
    private readonly long _remoteId;
    private readonly IDisposable _results;
    private ReviewAction _action = ReviewAction.Fetch;
    private Option<Guid> _reviewId = Option.None<Guid>();
    private string _reviewText = string.Empty;
    private ReviewViewState _viewState;

    public ReviewViewModel(IContainer container, IPublicationModel model, ISubMenuFlow subMenuFlow)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        _subMenuFlow = subMenuFlow ?? throw new ArgumentNullException(nameof(subMenuFlow));
        _reviewSyncService = container.Resolve<IReviewSyncService>();
        _remoteId = model.Publication.RemoteId;
        var userName = container.Resolve<ISettingsReader>()
            .GetSettings((IAppConfig config) => config.RalmetraUserName.Else(config.UserName));
        _viewState = ReviewViewState.Default(userName.ValueOr(string.Empty));
        ActionCommand = new DelegateCommand(InvokeAction, () => ViewState.CanInvokeAction).ObservesProperty(() => ViewState);
        SkipCommand = new DelegateCommand(() => _subMenuFlow.NextSubMenu(Kind), () => ViewState.CanSkip).ObservesProperty(() => ViewState);
        _results = EventsHub.EventsStream<ReviewActionResult>()
            .Where(result => result.Request.RemoteId == _remoteId)
            .ObserveOnUI()
            .Subscribe(OnResult);
        Fetch();
    }

    public PublicationSubMenuKind Kind => PublicationSubMenuKind.Review;

    public ICommand ActionCommand { get; }

    public ICommand SkipCommand { get; }

    public string ReviewText
    {
        get => _reviewText;
        set
        {
            if (SetProperty(ref _reviewText, value))
            {
                ViewState = ViewState.WithCanInvokeAction(_action, value.SomeNotNull());
            }
        }
    }

    public ReviewViewState ViewState
    {
        get => _viewState;
        private set => SetProperty(ref _viewState, value);
    }

    private void InvokeAction()
    {
        if (_action == ReviewAction.Fetch)
        {
            Fetch();
            return;
        }

        Show(ReviewAction.Store, true, Option.None<string>(), ViewState.ActionText);
        _reviewSyncService.StoreReview(_remoteId, ReviewText, _reviewId);
    }

    private void Fetch()
    {
        Show(ReviewAction.Fetch, true, Option.None<string>(), string.Empty);
        _reviewSyncService.FetchReviewForPublication(_remoteId);
    }

    /// <summary>
    /// A fetched review (none when the title has none yet) can be edited and stored; a stored one
    /// moves the flow on; after any failure the next action fetches the review again.
    /// </summary>
    private void OnResult(ReviewActionResult result)
    {
        if (!result.IsSuccess)
        {
            Show(ReviewAction.Fetch, false, result.BackendMessage, StringResources.Retry);
            return;
        }

        result.Review.MatchSome(review => _reviewId = review.Id.Some());
        if (result.Request.Kind == ReviewAction.Store)
        {
            Show(ReviewAction.Store, false, Option.None<string>(), StringResources.Ok);
            _subMenuFlow.NextSubMenu(Kind);
            return;
        }

        result.Review.MatchSome(review => ReviewText = review.Content ?? string.Empty);
        Show(ReviewAction.Store, false, Option.None<string>(), StringResources.Ok);
    }

    private void Show(ReviewAction action, bool inProgress, Option<string> errorText, string actionText)
    {
        _action = action;
        ViewState = ViewState.WithErrorText(errorText)
            .WithActionText(actionText)
            .WithActionInProgress(inProgress)
            .WithCanInvokeAction(action, ReviewText.SomeNotNull())
            .WithCanSkip(action);
    }

    /// <summary>
    /// Shown again after a failed fetch, the review is fetched again.
    /// </summary>
    public void OnAppear()
    {
        if (_action == ReviewAction.Fetch && !ViewState.ActionInProgress)
        {
            Fetch();
        }
    }

    /// <summary>
    /// Leaving the sub-menu clears the message of a failure.
    /// </summary>
    public void OnDisappear() => ViewState = ViewState.WithErrorText(Option.None<string>());

    public void Dispose() => _results.Dispose();
}
