using Ralmetra.Kindle.Common;
using Optional;
using System;
using System.Threading.Tasks;

namespace System.Reactive.Linq
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// ConfigureAwait for reactive world. Semantically same as Task.Run.
        /// It runs using ScheduleProvider.TaskPool scheduler.
        /// </summary>
        /// <typeparam name="T">Type of emitted values.</typeparam>
        /// <param name="source">Source sequence.</param>
        /// <returns>Returns wrapped sequence so that sequence is executed using TaskPool scheduler.</returns>
        public static IObservable<T> RunInTask<T>(this IObservable<T> source)
        {
            // The null check happens when the query is built, not deferred until subscription.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // SubscribeOn moves only the subscription and the source's own work onto the task
            // pool; observers may still be called on whatever thread the source emits from.
            return source
                .SubscribeOn(GetScheduleProvider().TaskPool);
        }
        /// <summary>
        /// Throttles the sequence on the ScheduleProvider.TaskPool scheduler.
        /// </summary>
        /// <typeparam name="T">Type of emitted values.</typeparam>
        /// <param name="source">Source sequence.</param>
        /// <param name="dueTime">Specifies the timeout duration for each event.</param>
        /// <returns>The source sequence with the publishing events being throttled.</returns>
        public static IObservable<T> ThrottleOnTask<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // The throttle timer runs on the task pool, so the values that get through arrive on a
            // pool thread, not the caller's thread.
            return source.Throttle(dueTime, GetScheduleProvider().TaskPool);
        }

        private static IScheduleProvider GetScheduleProvider()
        {
            // The fallback is read on every call, so each operator picks its scheduler when the
            // query is built, not when it is subscribed.
            return _scheduleProvider.ValueOr(() => ScheduleProvider.Instance);
        }

        private static Option<IScheduleProvider> _scheduleProvider = Option.None<IScheduleProvider>();
    }
}
