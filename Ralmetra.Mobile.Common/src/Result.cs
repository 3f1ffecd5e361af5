/*
 * Value-type outcome holding either a value or an exception, with IsSuccess telling which one is
 * meaningful. Callers read it through ValueOr or the OnSuccess and OnError callbacks, or chain
 * further work with Map and FlatMap. Both chaining methods pass an existing error through
 * unchanged without invoking the mapping.
 */
using System;

namespace Ralmetra.Mobile.Common
{
    public struct Result<T>
    {
        private readonly T _value;
        private readonly Exception _error;

        internal Result(T value)
        {
            _value = value;
            _error = null;
            IsSuccess = true;
        }

        internal Result(Exception error)
        {
            _value = default(T);
            // An error result must carry an exception, so this constructor never produces one that
            // hands null to OnError.
            _error = error ?? throw new ArgumentNullException(nameof(error));
            IsSuccess = false;
        }

        /// <summary>
        /// Set only by the constructors; a default(Result&lt;T&gt;) reports false here while
        /// holding no exception.
        /// </summary>
        public bool IsSuccess { get; }

        public bool IsError => !IsSuccess;

        public T ValueOr(T defaultValue)
        {
            // On an error, _value is default(T), so the caller's fallback is returned instead.
            return IsError ? defaultValue : _value;
        }

        public void OnError(Action<Exception> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (IsError)
            {
                action(_error);
            }
        }

        public void OnSuccess(Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (IsSuccess)
            {
                action(_value);
            }
        }

        public Result<TOut> Map<TOut>(Func<T, TOut> mapping)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // Example: a success holding 3 mapped by x => x * 2 gives a success holding 6, while
            // an error Result<int> mapped to string gives an error Result<string> with the same
            // exception.
            return IsError ? Result.Error<TOut>(_error) : Result.Success(mapping(_value));
        }

        public Result<TOut> FlatMap<TOut>(Func<T, Result<TOut>> mapping)
        {
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // Unlike Map, the mapping returns its own Result, so a failure it reports becomes the
            // outcome directly instead of being nested.
            return IsError ? Result.Error<TOut>(_error) : mapping(_value);
        }
    }
}
