using Ralmetra.Mobile.Sync.Publications.Reviews;
using Optional;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;

/// <summary>
/// What the review sub-menu shows, as an immutable value: each With* call gives a new state. A
/// review can be fetched whenever no action runs, and stored only when its text is 1 to
/// MaxReviewLength characters long; the text can be edited, and the review skipped, only while no
/// store runs.
/// </summary>
public sealed class ReviewViewState
{
    public const int MaxReviewLength = 10_000;

    private ReviewViewState(string userName, bool canInvokeAction, bool actionInProgress, bool canEdit,
        string actionText, Option<string> errorText, bool canSkip)
    {
        UserName = userName;
        CanInvokeAction = canInvokeAction;
        ActionInProgress = actionInProgress;
        CanEdit = canEdit;
        ActionText = actionText;
        ErrorText = errorText;
        CanSkip = canSkip;
    }

    public string UserName { get; }

    public bool CanInvokeAction { get; }

    public bool ActionInProgress { get; }

    public bool CanEdit { get; }

    public string ActionText { get; }

    public Option<string> ErrorText { get; }

    public bool CanSkip { get; }

    public static ReviewViewState Default(string userName) =>
        new(userName, false, false, false, string.Empty, Option.None<string>(), false);

    public ReviewViewState WithErrorText(Option<string> errorText) =>
        new(UserName, CanInvokeAction, ActionInProgress, CanEdit, ActionText, errorText, CanSkip);

    public ReviewViewState WithActionInProgress(bool actionInProgress) =>
        new(UserName, CanInvokeAction, actionInProgress, CanEdit, ActionText, ErrorText, CanSkip);

    public ReviewViewState WithActionText(string actionText) =>
        new(UserName, CanInvokeAction, ActionInProgress, CanEdit, actionText, ErrorText, CanSkip);

    public ReviewViewState WithCanInvokeAction(ReviewAction action, Option<string> reviewText) =>
        new(UserName,
            !ActionInProgress && (action == ReviewAction.Fetch || reviewText.Exists(text => text.Length > 0 && text.Length <= MaxReviewLength)),
            ActionInProgress, CanEdit, ActionText, ErrorText, CanSkip);

    public ReviewViewState WithCanSkip(ReviewAction action) =>
        new(UserName, CanInvokeAction, ActionInProgress,
            action == ReviewAction.Store && !ActionInProgress,
            ActionText, ErrorText,
            action == ReviewAction.Fetch || !ActionInProgress);
}
