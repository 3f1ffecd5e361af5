/*
 * Maps a SchedulerKind value to the matching scheduler on an IScheduleProvider, so callers can
 * pick an Rx scheduler by enum value.
 */
namespace Ralmetra.Core.Utils.Client.Extensions;

using System;

using System.Reactive.Concurrency;

public static class SchedulerKindExtensions
{
    public static IScheduler ToScheduler(this SchedulerKind kind, IScheduleProvider provider)
    {
        // Any value outside the five named members, such as a cast integer, throws
        // ArgumentOutOfRangeException.
        return kind switch
        {
            SchedulerKind.CurrentThread => provider.CurrentThread,
            SchedulerKind.Immediate => provider.Immediate,
            SchedulerKind.NewThread => provider.NewThread,
            SchedulerKind.TaskPool => provider.TaskPool,
            SchedulerKind.UiScheduler => provider.UiScheduler,
            _ => throw new ArgumentOutOfRangeException($"Scheduler kind {kind} is not supported")
        };
    }
}
