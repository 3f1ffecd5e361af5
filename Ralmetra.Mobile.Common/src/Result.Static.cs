/*
 * Factory helpers for Result<T>: build a success or an error directly, or run a delegate and
 * capture either its return value or any exception it throws.
 */
using System;
using System.Reactive;

namespace Ralmetra.Mobile.Common
{
    public static class Result
    {
        public static Result<T> Success<T>(T result)
        {
            return new Result<T>(result);
        }

        public static Result<T> Error<T>(Exception error)
        {
            return new Result<T>(error);
        }

        public static Result<T> Do<T>(Func<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            try
            {
                return Success(action());
            }
            catch (Exception e)
            {
                // Every exception type becomes an error result here; only a null delegate throws
                // instead.
                return Error<T>(e);
            }
        }

        /// <summary>
        /// Void actions return Unit.Default so they reuse the generic path. A null action is not
        /// rejected up front: the wrapping lambda is non-null, so calling action throws
        /// NullReferenceException inside it, and that comes back as an error result.
        /// </summary>
        public static Result<Unit> Do(Action action)
        {
            return Do(() =>
            {
                action();
                return Unit.Default;
            });
        }
    }
}
