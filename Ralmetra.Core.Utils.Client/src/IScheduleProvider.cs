/*
 * Exposes one Rx scheduler for each SchedulerKind member, looked up by ToScheduler.
 */
namespace Ralmetra.Core.Utils.Client;

using System.Reactive.Concurrency;

public interface IScheduleProvider
{
    IScheduler CurrentThread { get; }

    IScheduler UiScheduler { get; }

    IScheduler Immediate { get; }

    IScheduler NewThread { get; }

    IScheduler TaskPool { get; }
}
