/*
 * Links Optional's Option<T, TE> results with Rx observers. Each publish helper pushes one Some
 * value or one None error and then completes the observer, which suits single-result streams.
 * Subscribe passes each emitted option to either a success callback, which ignores the value, or a
 * failure callback, which receives the error.
 */
using System;
using System.Reactive;
using Optional;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class ObserverExtensions
    {
        public static void PublishOptionValue<T, TE>(this IObserver<Option<T, TE>> obs, T value)
        {
            if (obs == null)
            {
                throw new ArgumentNullException(nameof(obs));
            }
            
            // T is unconstrained, so for value types this check is always false; only null
            // references are rejected.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            
            obs.OnNext(Option.Some<T, TE>(value));
            obs.OnCompleted();
        }
        
        public static void PublishOptionError<T, TE>(this IObserver<Option<T, TE>> obs, TE error)
        {
            if (obs == null)
            {
                throw new ArgumentNullException(nameof(obs));
            }
            
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }
            
            obs.OnNext(Option.None<T, TE>(error));
            obs.OnCompleted();
        }

        public static IDisposable Subscribe<T, TE>(this IObservable<Option<T, TE>> stream, Action onSuccess, Action<TE> onFailure)
        {
            return stream.Subscribe(res =>
            {
                res.Match(_ => { onSuccess(); }, onFailure);
            });
        }
    }
}
