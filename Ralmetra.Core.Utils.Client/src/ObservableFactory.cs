namespace Ralmetra.Core.Utils.Client;

using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

/// <summary>
/// Wraps one call as a cold observable that emits one value and completes; the call runs again on
/// every subscription (the Kindle client's ObservableFactory does the same for its callers).
/// </summary>
public static class ObservableFactory
{
    public static IObservable<T> CreateSingle<T>(Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        return Observable.Defer(() => Observable.Return(action(), Scheduler.Immediate));
    }

    /// <summary>
    /// The task starts anew per subscription; Rx rejects a null delegate.
    /// </summary>
    public static IObservable<T> CreateSingle<T>(Func<Task<T>> action) => Observable.FromAsync(action);

    public static IObservable<Unit> CreateUnit(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        return CreateSingle(() =>
        {
            action();
            return Unit.Default;
        });
    }

    public static IObservable<Unit> CreateUnit(Func<Task> action) => Observable.FromAsync(action);

    /// <summary>
    /// Emits once after the due time, timed on the task pool scheduler of the provider that
    /// ObservableExtensions.Init set.
    /// </summary>
    public static IObservable<long> TimerOnTask(TimeSpan dueTime) =>
        Observable.Timer(dueTime, System.Reactive.Linq.ObservableExtensions.ScheduleProvider.TaskPool);
}
