/*
 * Wraps a synchronous or asynchronous value-producing function as an observable that, for each
 * subscriber, runs the function once, emits its single result and then completes.
 */
namespace Ralmetra.Kindle.Common
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    public static class ObservableFactory
    {
        public static IObservable<T> CreateSingle<T>(Func<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return Observable.Create<T>(
                obs =>
                    {
                        // The function runs afresh inside each Subscribe call, on the subscribing
                        // thread, so its work is repeated per subscriber.
                        obs.OnNext(action.Invoke());
                        obs.OnCompleted();
                        return Disposable.Empty;
                    });
        }

        public static IObservable<T> CreateSingle<T>(Func<Task<T>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return Observable.Create<T>(
                async obs =>
                    {
                        var x = await action();
                        obs.OnNext(x);
                        obs.OnCompleted();
                        // Disposing the subscription does not cancel the awaited function.
                        return Disposable.Empty;
                    });
        }
    }
}
