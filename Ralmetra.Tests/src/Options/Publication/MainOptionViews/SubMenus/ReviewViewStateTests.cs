/*
 * Tests ReviewViewState, a view state that the Default factory creates and that With methods
 * replace with new instances rather than modify. Each test starts from Default, calls one or more
 * With methods, and checks every flag so that only the intended fields change. The tests also pin
 * down derived rules. For Fetch, CanInvokeAction is true unless an action is in progress. For
 * Store, it depends on the review text length. CanSkip and CanEdit are set from the action and the
 * in-progress flag.
 */
using Ralmetra.Mobile.Sync.Publications.Reviews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Options.Publication.MainOptionViews.SubMenus;

[TestFixture]
public class ReviewViewStateTests
{
    /// <summary>
    /// Checks the baseline every other test builds on: only UserName comes from the argument, all
    /// flags are false, ActionText is empty and ErrorText is None.
    /// </summary>
    [Test]
    public void Default_CreatesDefaultStateWithUserName_Invoked()
    {
        // Given
        const string name = "name";

        // When
        var viewState = ReviewViewState.Default(name);

        // Then
        Assert.AreEqual(name, viewState.UserName);
        // All three flags start false, so a later true value can only come from the With call
        // under test.
        Assert.IsFalse(viewState.CanInvokeAction);
        Assert.IsFalse(viewState.ActionInProgress);
        Assert.IsFalse(viewState.CanEdit);
        Assert.AreEqual(string.Empty, viewState.ActionText);
        Assert.AreEqual(Option.None<string>(), viewState.ErrorText);
        Assert.IsFalse(viewState.CanSkip);
    }

    /// <summary>
    /// WithErrorText takes an Option, so an error is set by passing Some and would be cleared by
    /// passing None.
    /// </summary>
    [Test]
    public void WithErrorText_CreatesNewStateWithErrorText_Invoked()
    {
        // Given
        const string name = "name";
        const string error = "error";

        // When
        var viewState = ReviewViewState
            .Default(name);
        var result = viewState
            .WithErrorText(error.Some());

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.IsFalse(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(error.Some(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        // AreNotSame shows the With call returns a fresh instance instead of modifying the
        // receiver.
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// Setting the in-progress flag on its own does not recompute CanInvokeAction or CanSkip; those
    /// change only through their own With calls.
    /// </summary>
    [Test]
    public void WithActionInProgress_CreatesNewStateWithActionInProgress_Invoked()
    {
        // Given
        const string name = "name";

        // When
        var viewState = ReviewViewState
            .Default(name);
        var result = viewState
            .WithActionInProgress(true);

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.IsTrue(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// WithActionText changes only the text; the test expects CanEdit to stay false.
    /// </summary>
    [Test]
    public void WithActionText_CreatesNewStateWithCanEdit_WithActionText()
    {
        // Given
        const string name = "name";
        const string actionText = "test";

        // When
        var viewState = ReviewViewState
            .Default(name);
        var result = viewState
            .WithActionText(actionText);

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.IsFalse(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(actionText, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// With Fetch and no text, the action becomes invocable straight from the default state.
    /// </summary>
    [Test]
    public void WithCanInvokeAction_CreatesNewState_ActionIsFetch()
    {
        // Given
        const string name = "name";
        const ReviewAction action = ReviewAction.Fetch;

        // When
        var viewState = ReviewViewState
            .Default(name);
        var result = viewState
            .WithCanInvokeAction(action, Option.None<string>());

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsTrue(result.CanInvokeAction);
        Assert.IsFalse(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// The chain enables Fetch, marks an action in progress, then re-evaluates Fetch. The second
    /// evaluation gives false, which shows CanInvokeAction is recomputed from the current
    /// in-progress flag.
    /// </summary>
    [Test]
    public void WithCanInvokeAction_CreatesNewState_ActionIsInProgress()
    {
        // Given
        const string name = "name";
        const ReviewAction action = ReviewAction.Fetch;

        // When
        var viewState = ReviewViewState
            .Default(name);
        // The first WithCanInvokeAction sets the flag to true, so the final false must come from
        // the in-progress check.
        var result = viewState
            .WithCanInvokeAction(action, Option.None<string>())
            .WithActionInProgress(true)
            .WithCanInvokeAction(action, Option.None<string>());

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.IsTrue(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// Boundary cases for Store: the text must hold between 1 and 10,000 characters inclusive. For
    /// example, 10,000 gives true and 10,001 gives false, as does an empty string.
    /// </summary>
    [Test]
    [TestCase(0, false)]
    [TestCase(1, true)]
    [TestCase(10_000, true)]
    [TestCase(10_001, false)]
    public void WithCanInvokeAction_CreatesNewStateBasedOnReviewTextLength_ActionIsStore(
        int length,
        bool canInvoke
    )
    {
        // Given
        const string name = "name";
        const ReviewAction action = ReviewAction.Store;
        // Builds text of exactly the case's length, so only length varies between cases.
        var text = new string('a', length);

        // When
        var viewState = ReviewViewState
            .Default(name);
        // The Fetch call first sets CanInvokeAction to true. The false cases therefore prove that
        // the Store call also clears the flag, not just sets it.
        var result = viewState
            .WithCanInvokeAction(ReviewAction.Fetch, Option.None<string>())
            .WithCanInvokeAction(action, text.Some());

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.AreEqual(canInvoke, result.CanInvokeAction);
        Assert.IsFalse(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsFalse(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// For Fetch, CanSkip is true from the default state, which has no action in progress.
    /// </summary>
    [Test]
    public void WithCanSkip_CanSkip_ActionIsFetch()
    {
        // Given
        const string name = "name";
        const ReviewAction action = ReviewAction.Fetch;

        // When
        var viewState = ReviewViewState
            .Default(name);
        var result = viewState
            .WithCanSkip(action);

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.IsFalse(result.ActionInProgress);
        Assert.IsFalse(result.CanEdit);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.IsTrue(result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// For Store, CanSkip is the inverse of ActionInProgress: in progress gives false and idle
    /// gives true.
    /// </summary>
    [Test]
    [TestCase(true, false)]
    [TestCase(false, true)]
    public void WithCanSkip_CanSkipIsInvertedActionInProgress_ActionIsStore(
        bool actionInProgress,
        bool canSkip
    )
    {
        // Given
        const string name = "name";
        const ReviewAction action = ReviewAction.Store;

        // When
        var viewState = ReviewViewState
            .Default(name);
        // The in-progress flag is set before WithCanSkip, because CanSkip is read from it at that
        // moment.
        var result = viewState
            .WithActionInProgress(actionInProgress)
            .WithCanSkip(action);

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.AreEqual(actionInProgress, result.ActionInProgress);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.AreEqual(canSkip, result.CanSkip);
        Assert.AreNotSame(result, viewState);
    }

    /// <summary>
    /// CanEdit is true only for Store with no action in progress. Fetch never allows editing,
    /// whatever the in-progress flag is.
    /// </summary>
    [Test]
    [TestCase(ReviewAction.Fetch, true, false)]
    [TestCase(ReviewAction.Fetch, false, false)]
    [TestCase(ReviewAction.Store, false, true)]
    [TestCase(ReviewAction.Store, true, false)]
    public void WithCanSkip_SetsCanEdit(
        ReviewAction action,
        bool actionInProgress,
        bool canEdit
    )
    {
        // Given
        const string name = "name";

        // When
        var viewState = ReviewViewState
            .Default(name);
        // The order matters here as well: WithCanSkip computes CanEdit from the in-progress flag
        // set just before it.
        var result = viewState
            .WithActionInProgress(actionInProgress)
            .WithCanSkip(action);

        // Then
        Assert.AreEqual(name, result.UserName);
        Assert.IsFalse(result.CanInvokeAction);
        Assert.AreEqual(canEdit, result.CanEdit);
        Assert.AreEqual(actionInProgress, result.ActionInProgress);
        Assert.AreEqual(string.Empty, result.ActionText);
        Assert.AreEqual(Option.None<string>(), result.ErrorText);
        Assert.AreNotSame(result, viewState);
    }
}
