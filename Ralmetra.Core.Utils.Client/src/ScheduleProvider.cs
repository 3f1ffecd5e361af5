namespace Ralmetra.Core.Utils.Client;

using System;
using System.Reactive.Concurrency;
using System.Threading;

/// <summary>
/// The app's schedulers. The UI scheduler posts to the synchronization context of the thread
/// that first reads Instance (the platform's main thread); without one, UI work runs in order on
/// one thread of its own.
/// </summary>
public sealed class ScheduleProvider : IScheduleProvider
{
    private static readonly Lazy<ScheduleProvider> LazyInstance = new Lazy<ScheduleProvider>(() => new ScheduleProvider());

    private ScheduleProvider()
    {
        var context = SynchronizationContext.Current;
        UiScheduler = context != null ? new SynchronizationContextScheduler(context) : new EventLoopScheduler();
    }

    public static IScheduleProvider Instance => LazyInstance.Value;

    public IScheduler CurrentThread => Scheduler.CurrentThread;

    public IScheduler UiScheduler { get; }

    public IScheduler Immediate => Scheduler.Immediate;

    public IScheduler NewThread => NewThreadScheduler.Default;

    public IScheduler TaskPool => TaskPoolScheduler.Default;
}
