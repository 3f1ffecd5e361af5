/*
 * Wraps any value in an observable that emits it once and completes.
 */
using System.Reactive.Linq;

namespace Ralmetra.Tests.Extensions
{
    public static class GenericExtensions
    {
        public static IObservable<T> ToInstantObservable<T>(
            this T data)
            => Observable.Return(data);
    }
}
