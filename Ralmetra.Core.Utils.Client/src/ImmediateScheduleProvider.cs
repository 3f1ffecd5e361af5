namespace Ralmetra.Core.Utils.Client;

using System.Reactive.Concurrency;

/// <summary>
/// Runs all work at once on the calling thread, whatever kind of scheduler is asked for.
/// </summary>
public sealed class ImmediateScheduleProvider : IScheduleProvider
{
    public static ImmediateScheduleProvider Instance { get; } = new ImmediateScheduleProvider();

    private ImmediateScheduleProvider()
    {
    }

    public IScheduler CurrentThread => Scheduler.Immediate;

    public IScheduler UiScheduler => Scheduler.Immediate;

    public IScheduler Immediate => Scheduler.Immediate;

    public IScheduler NewThread => Scheduler.Immediate;

    public IScheduler TaskPool => Scheduler.Immediate;
}
