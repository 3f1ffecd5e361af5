/*
 * Tests the shared behaviour of PasswordActionDialogModel through a private subclass whose left
 * and right actions are delegates supplied by each test. The delegates either do nothing or set
 * the in-progress flags. This lets the tests check that IsLeftActionInProgress and
 * IsRightActionInProgress feed IsAnyActionInProgress and raise change notifications. Other tests
 * assign Password directly to exercise validation: an empty or five-character value gives an
 * error, while six characters does not. ForgotPasswordCommand is checked to publish ResetPassword
 * on ResultStream.
 */
using Ralmetra.Core.TestUtils.Extensions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs.Password;
using Ralmetra.Dialogs.Results;
using NUnit.Framework;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Ralmetra.Tests.Dialogs.Password;

[TestFixture]
public class PasswordActionDialogModelTests
{
    [SetUp]
    public void Setup()
    {
        // Runs before every test so the reactive helpers are configured with
        // ImmediateScheduleProvider; the assertions read state straight after Execute, with no
        // waiting.
        System.Reactive.Linq.ObservableExtensions.Init(ImmediateScheduleProvider.Instance, true);
    }

    /// <summary>
    /// Shared do-nothing action for whichever side a test does not exercise; the fake's constructor
    /// rejects null delegates, so a placeholder is needed.
    /// </summary>
    private Action<FakePasswordActionDialogModel> _noOp = ActionExtensions.NoOp<FakePasswordActionDialogModel>();

    [Test]
    public void Construct_IsAnyActionInProgress_IsLeftActionInProgressIsTrue()
    {
        // The left delegate sets the flag from inside LeftAction, so IsAnyActionInProgress turning
        // true after Execute shows it is derived from the left flag.
        var vm = new FakePasswordActionDialogModel(m => m.UpdateLeftActionInProgress(true), _noOp);
        Assert.IsFalse(vm.IsAnyActionInProgress);
        
        vm.LeftActionCommand.Execute(null);
        
        Assert.IsTrue(vm.IsLeftActionInProgress);
        Assert.IsTrue(vm.IsAnyActionInProgress);
    }
    
    [Test]
    public void Construct_IsAnyActionInProgress_IsRightActionInProgressIsTrue()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, m => m.UpdateRightActionInProgress(true));
        Assert.IsFalse(vm.IsAnyActionInProgress);

        vm.RightActionCommand.Execute(null);

        Assert.IsTrue(vm.IsRightActionInProgress);
        Assert.IsTrue(vm.IsAnyActionInProgress);
    }

    [Test]
    public void Password_PropertyChangedEventIsRaised_Set()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, _noOp);
        // AssertPropertyChangedWasRaised watches the first lambda's property while the second
        // lambda assigns it.
        vm.AssertPropertyChangedWasRaised(s => s.Password, s => s.Password = "123123");
    }

    [Test]
    public void IsLeftActionInProgress_PropertyChangedEventIsRaised_Set()
    {
        var vm = new FakePasswordActionDialogModel(m => m.UpdateLeftActionInProgress(true), _noOp);
        // Here the property changes only through the command: Execute runs LeftAction, whose
        // delegate sets the flag.
        vm.AssertPropertyChangedWasRaised(s => s.IsLeftActionInProgress, s => s.LeftActionCommand.Execute(null));
    }

    [Test]
    public void IsRightActionInProgress_PropertyChangedEventIsRaised_Set()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, m => m.UpdateRightActionInProgress(true));
        vm.AssertPropertyChangedWasRaised(s => s.IsRightActionInProgress, s => s.RightActionCommand.Execute(null));
    }

    [Test]
    public void IsAnyActionInProgress_PropertyChangedEventIsRaised_Set()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, m => m.UpdateRightActionInProgress(true));
        // Only the right flag is set, yet IsAnyActionInProgress must still raise its own
        // notification, so the derived property has to notify whenever a source flag changes.
        vm.AssertPropertyChangedWasRaised(s => s.IsAnyActionInProgress, s => s.RightActionCommand.Execute(null));
    }

    [Test]
    public void LeftActionCommand_LeftAction_IsInvoked()
    {
        var wasInvoked = false;
        var vm = new FakePasswordActionDialogModel(_ => wasInvoked = true, _noOp);

        vm.LeftActionCommand.Execute(null);

        Assert.IsTrue(wasInvoked);
    }

    [Test]
    public void LeftActionCommand_RightAction_IsInvoked()
    {
        var wasInvoked = false;
        var vm = new FakePasswordActionDialogModel(_noOp, _ => wasInvoked = true);

        vm.RightActionCommand.Execute(null);

        Assert.IsTrue(wasInvoked);
    }

    [Test]
    public void Password_SetWithInvalidValue_PasswordErrorHasValue()
    {
        // Assigning Password alone is enough to populate PasswordError; no command is executed.
        // The fake's canValidate defaults to true here.
        var vm = new FakePasswordActionDialogModel(_noOp, _noOp) { Password = string.Empty};
        
        Assert.IsTrue(vm.HasPasswordError);
        Assert.IsNotEmpty(vm.PasswordError);
    }

    [Test]
    [TestCase(5,true)]
    [TestCase(6,false)]
    public void Password_IsInvalid_PasswordIsShorterThanSixCharacters(int length, bool hasErrors)
    {
        var vm = new FakePasswordActionDialogModel(_noOp, _noOp) { Password = new string('a', length) };
        Assert.AreEqual(hasErrors, vm.HasPasswordError);
    }

    [Test]
    public void PasswordError_PropertyChangedEventIsRaised_ValueChanges()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, _noOp);
        // Assigning an empty password must raise PasswordError's change notification, not just
        // update its value.
        vm.AssertPropertyChangedWasRaised(s => s.PasswordError, s => s.Password = string.Empty);
    }

    [Test]
    public void HasPasswordError_PropertyChangedEventIsRaised_ValueChanges()
    {
        var vm = new FakePasswordActionDialogModel(_noOp, _noOp);
        vm.AssertPropertyChangedWasRaised(s => s.HasPasswordError, s => s.Password = string.Empty);
    }

    [Test]
    public void ForgotPasswordCommand_ResetPasswordResultIsPushedToResultStream_Executed()
    {
        var sut = new FakePasswordActionDialogModel(_noOp, _noOp);
        var wasPublished = false;
        sut.ResultStream
           .Where(x => x == PasswordActionResult.ResetPassword)
           .Take(1)
           .Subscribe(_ => { wasPublished = true; });

        sut.ForgotPasswordCommand.Execute(null);

        Assert.IsTrue(wasPublished);
    }

    /// <summary>
    /// Private subclass that forwards LeftAction and RightAction to the supplied delegates and
    /// passes four empty strings to the base constructor. A null delegate throws
    /// ArgumentNullException while the fields initialize. canValidate defaults to true and is what
    /// CanValidatePassword returns.
    /// </summary>
    private class FakePasswordActionDialogModel(
        Action<FakePasswordActionDialogModel> leftAction,
        Action<FakePasswordActionDialogModel> rightAction,
        bool canValidate = true)
        : PasswordActionDialogModel(string.Empty, string.Empty, string.Empty, string.Empty)
    {
        private readonly Action<FakePasswordActionDialogModel> _leftAction = leftAction ?? throw new ArgumentNullException(nameof(leftAction));
        private readonly Action<FakePasswordActionDialogModel> _rightAction = rightAction ?? throw new ArgumentNullException(nameof(rightAction));
        private readonly bool _canValidate = canValidate;

        /// <summary>
        /// Public wrapper so test delegates can set the in-progress flag, whose setter is reachable
        /// from this subclass but not from the test methods.
        /// </summary>
        public void UpdateLeftActionInProgress(bool state)
        {
            IsLeftActionInProgress = state;
        }

        public void UpdateRightActionInProgress(bool state)
        {
            IsRightActionInProgress = state;
        }

        /// <summary>
        /// Runs the delegate synchronously and then awaits a finished task, so the returned task is
        /// already complete when the command's call returns.
        /// </summary>
        protected override async Task LeftAction()
        {
            _leftAction.Invoke(this);
            await Task.CompletedTask;
        }

        /// <summary>
        /// Non-async form of the same pattern: the delegate runs, then an already-completed task is
        /// returned.
        /// </summary>
        protected override Task RightAction()
        {
            _rightAction.Invoke(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the constructor flag; every test in this fixture leaves it at its default of
        /// true.
        /// </summary>
        protected override bool CanValidatePassword()
        {
            return _canValidate;
        }
    }
}
