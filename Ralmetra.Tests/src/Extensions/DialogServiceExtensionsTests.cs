/*
 * Tests the AskQuestion extension on a dialog service, which shows a message model and then runs
 * one of two actions. A strict service mock returns a one-shot observable holding a chosen
 * DialogResult. After the shared virtual scheduler is advanced, flags set by the actions show
 * which one ran: positive results run the first action and all other results run the second. Each
 * of the four arguments is also checked for a null guard.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class DialogServiceExtensionsTests
    {
        private Mock<IMessageDialogModel> _model = null!;
        /// <summary>
        /// The provider is a shared singleton, so SetUp calls Init before every test rather than
        /// building a new one.
        /// </summary>
        private readonly TestScheduleProvider _schedule = TestScheduleProvider.Instance;
        /// <summary>
        /// One second expressed in ticks, at 100 nanoseconds each, is 10,000,000, which is the unit
        /// AdvanceBy expects.
        /// </summary>
        private readonly long _timeInterval = TimeSpan.FromSeconds(1).Ticks;

        [SetUp]
        public void Setup()
        {
            // The model mock is strict and is never set up, so any member call on it during a test
            // would throw.
            _model = new Mock<IMessageDialogModel>(MockBehavior.Strict);
            _schedule.Init();
        }
        
        /// <summary>
        /// The other arguments are valid here, so only the null service can be the reason for the
        /// exception.
        /// </summary>
        [Test]
        public void AskQuestion_ThrowsANE_DialogServiceIsNull() =>
            Assert.Throws<ArgumentNullException>(() => DialogServiceExtensions.AskQuestion(
                null!,
                _model.Object,
                ActionExtensions.NoOp(),
                ActionExtensions.NoOp()));
        
        [Test]
        public void AskQuestion_ThrowsANE_MessageDialogModelIsNull() =>
            Assert.Throws<ArgumentNullException>(() => new Mock<IDialogService>(MockBehavior.Strict).Object.AskQuestion(
                null!,
                ActionExtensions.NoOp(),
                ActionExtensions.NoOp()));
        
        [Test]
        public void AskQuestion_ThrowsANE_PositiveActionIsNull() =>
            Assert.Throws<ArgumentNullException>(() => new Mock<IDialogService>(MockBehavior.Strict).Object.AskQuestion(
                _model.Object,
                null!,
                ActionExtensions.NoOp()));
        
        [Test]
        public void AskQuestion_ThrowsANE_OtherActionIsNull() =>
            Assert.Throws<ArgumentNullException>(() => new Mock<IDialogService>(MockBehavior.Strict).Object.AskQuestion(
                _model.Object,
                ActionExtensions.NoOp(),
                null!));

        [TestCase(DialogResult.No)]
        [TestCase(DialogResult.ButtonOneSelected)]
        [TestCase(DialogResult.ButtonTwoSelected)]
        public void AskQuestion_InvokesOtherAction_DialogResultIsNotPositive(DialogResult res)
        {
            var dialogService = new Mock<IDialogService>(MockBehavior.Strict);
            // ShowMessage is matched for any model and returns Observable.Return, which emits the
            // chosen result once and then completes.
            dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(res));

            var positive = false;
            var other = false;

            var positiveAction = new Action(() => positive = true);
            var otherAction = new Action(() => other = true);

            dialogService.Object.AskQuestion(_model.Object, positiveAction, otherAction);

            // Advancing the virtual clock lets any work queued on the test scheduler run before
            // the flags are checked.
            _schedule.Schedule.AdvanceBy(_timeInterval);
            
            Assert.IsFalse(positive);
            Assert.IsTrue(other);
        }

        [TestCase(DialogResult.Ok)]
        [TestCase(DialogResult.Yes)]
        public void AskQuestion_InvokesPositiveAction_DialogResultIsPositive(DialogResult res)
        {
            var dialogService = new Mock<IDialogService>(MockBehavior.Strict);
            dialogService
                .Setup(x => x.ShowMessage(It.IsAny<IMessageDialogModel>()))
                .Returns(Observable.Return(res));

            var positive = false;
            var other = false;

            var positiveAction = new Action(() => positive = true);
            var otherAction = new Action(() => other = true);

            dialogService.Object.AskQuestion(_model.Object, positiveAction, otherAction);

            // Here the clock moves 100 ticks past one second, so anything due at exactly one
            // second has run.
            _schedule.Schedule.AdvanceBy(_timeInterval + 100);

            Assert.IsTrue(positive);
            Assert.IsFalse(other);
        }
    }
}
