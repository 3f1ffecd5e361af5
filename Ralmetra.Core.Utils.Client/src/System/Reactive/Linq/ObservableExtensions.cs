namespace System.Reactive.Linq;

using System.Reactive.Concurrency;

using Optional;

using Ralmetra.Core.Utils.Client;

/// <summary>
/// Where a sequence runs (RunIn...) and where its observers are called (ObserveOn...): on the UI
/// scheduler or the task pool of the provider that Init set.
/// </summary>
public static class ObservableExtensions
{
    private static Option<IScheduleProvider> _scheduleProvider = Option.None<IScheduleProvider>();

    private static bool _inline;

    /// <summary>
    /// The provider whose schedulers the operators use; ScheduleProvider.Instance until Init runs.
    /// </summary>
    internal static IScheduleProvider ScheduleProvider =>
        _scheduleProvider.ValueOr(() => Ralmetra.Core.Utils.Client.ScheduleProvider.Instance);

    /// <summary>
    /// Sets the provider the operators schedule on. With isEnabled the operators run everything
    /// inline on the calling thread instead (tests).
    /// </summary>
    public static void Init(this IScheduleProvider scheduleProvider, bool isEnabled = false)
    {
        _scheduleProvider = Option.Some(scheduleProvider ?? throw new ArgumentNullException(nameof(scheduleProvider)));
        _inline = isEnabled;
    }

    public static IObservable<T> RunInTask<T>(this IObservable<T> source) => RunOn(source, ScheduleProvider.TaskPool);

    public static IObservable<T> RunInUI<T>(this IObservable<T> source) => RunOn(source, ScheduleProvider.UiScheduler);

    public static IObservable<T> ObserveOnUI<T>(this IObservable<T> source) => ObserveOnScheduler(source, ScheduleProvider.UiScheduler);

    public static IObservable<T> ObserveOnTask<T>(this IObservable<T> source) => ObserveOnScheduler(source, ScheduleProvider.TaskPool);

    public static IObservable<T> RunInTaskObserveOnUI<T>(this IObservable<T> source) => source.RunInTask().ObserveOnUI();

    public static IObservable<T> RunInTaskObserveOnTask<T>(this IObservable<T> source) => source.RunInTask().ObserveOnTask();

    public static IObservable<T> RunInUIObserveOnUI<T>(this IObservable<T> source) => source.RunInUI().ObserveOnUI();

    public static IObservable<T> RunInUIObserveOnTask<T>(this IObservable<T> source) => source.RunInUI().ObserveOnTask();

    /// <summary>
    /// Throttles the sequence with its timer on the task pool scheduler.
    /// </summary>
    public static IObservable<T> ThrottleOnTask<T>(this IObservable<T> source, TimeSpan dueTime)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        return source.Throttle(dueTime, ScheduleProvider.TaskPool);
    }

    private static IObservable<T> RunOn<T>(IObservable<T> source, IScheduler scheduler)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        return _inline ? source : source.SubscribeOn(scheduler);
    }

    private static IObservable<T> ObserveOnScheduler<T>(IObservable<T> source, IScheduler scheduler)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        return _inline ? source : source.ObserveOn(scheduler);
    }
}
