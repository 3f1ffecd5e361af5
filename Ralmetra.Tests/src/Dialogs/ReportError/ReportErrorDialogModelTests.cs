/*
 * Tests that each command of ReportErrorDialogModel ends its result stream with exactly one
 * matching value, even when the command is executed twice. TestCommand subscribes and observes on
 * an immediate scheduler, so the stream's callbacks run synchronously inside the Execute calls and
 * the assertions can follow straight after.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs.ReportError;
using Ralmetra.Dialogs.Results;
using Optional;

namespace Ralmetra.Tests.Dialogs.ReportError;

[TestFixture]
public class ReportErrorDialogModelTests
{
    [Test]
    public void SendMessageCommand_OnExecute_SendMessageResultIsPublished()
    {
        TestCommand(reportErrorDialogModel =>
            {
                // The command runs twice to check that only the first execution emits.
                reportErrorDialogModel.SendMessageCommand.Execute(null);
                reportErrorDialogModel.SendMessageCommand.Execute(null);
            },
            ReportErrorResult.SendMessage);
    }

    [Test]
    public void SendReportCommand_OnExecute_SendReportResultIsPublished()
    {
        TestCommand(reportErrorDialogModel =>
            {
                reportErrorDialogModel.SendReportCommand.Execute(null);
                reportErrorDialogModel.SendReportCommand.Execute(null);
            },
            ReportErrorResult.SendReport);
    }

    [Test]
    public void CancelCommand_OnExecute_CancelResultIsPublished()
    {
        TestCommand(reportErrorDialogModel =>
            {
                reportErrorDialogModel.CancelCommand.Execute(null);
                reportErrorDialogModel.CancelCommand.Execute(null);
            },
            ReportErrorResult.Cancel);
    }

    private void TestCommand(Action<ReportErrorDialogModel> sendCommandAction, ReportErrorResult expectedResult)
    {
        var sut = new ReportErrorDialogModel();

        var onNextNumberOfCalls = 0;
        var wasOnCompletedCalled = false;

        // Starts as None so that a stream that never emits falls into the failing branch of Match
        // below.
        var onNextResult = Option.None<ReportErrorResult>();

        sut.ResultStream
            .SubscribeOn(_schedule.Immediate)
            .ObserveOn(_schedule.Immediate)
            .Subscribe(onNext: onNext =>
                {
                    onNextNumberOfCalls++;
                    onNextResult = Option.Some(onNext);
                },
                onCompleted: () => wasOnCompletedCalled = true);

        sendCommandAction(sut);

        // Completion with one value shows that the second Execute added nothing to the stream.
        Assert.True(wasOnCompletedCalled);
        Assert.AreEqual(1, onNextNumberOfCalls);

        onNextResult.Match(result => { Assert.AreEqual(expectedResult, result); },
            () => { Assert.IsTrue(false); });
    }

    /// <summary>
    /// The immediate provider runs scheduled work on the calling thread.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
}
