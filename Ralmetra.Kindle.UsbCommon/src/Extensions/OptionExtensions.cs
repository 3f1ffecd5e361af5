/*
 * Async helpers over the Optional library's Option types: one awaits a callback only when a value
 * is present, one matches a value-or-error option with an async success branch, and two retry a
 * synchronous option-producing function with a fixed delay between attempts.
 */
using System;
using System.Threading.Tasks;

using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.UsbCommon.Extensions
{
  public static class OptionExtensions
  {
    public static async Task MatchSomeAsync<T>(this Option<T> option, Func<T, Task> some)
    {
      if (some == null)
      {
        throw new ArgumentNullException("some");
      }

      if (option.HasValue)
      {
        await some(option.ValueOrFailure());
      }
    }

    public static async Task<TR> MatchAsync<T,TE,TR>(this Option<T, TE> option, Func<T, Task<TR>> some, Func<TE, TR> none)
    {
      if (some == null)
      {
        throw new ArgumentNullException("some");
      }

      if (none == null)
      {
        throw new ArgumentNullException("none");
      }

      return option.HasValue ? await some(option.ValueOrFailure()) : none(option.GetError().ValueOrFailure());
    }

    private static Option<TE> GetError<T,TE>(this Option<T, TE> option)
    {
      // Turns the error side into its own Option: None when a value exists and Some(error)
      // otherwise, so ValueOrFailure is only called on failed options.
      return option.Match(_ => Option.None<TE>(), Option.Some);
    }

    public static async Task<Option<T>> RetryAsync<T>(this Func<Option<T>> func, int maxRetries,
      int retryDelayInMs = 500)
    {
      if (func == null)
      {
        throw new ArgumentNullException("func");
      }

      // Runs up to maxRetries + 1 attempts: with maxRetries 2, func is called three times, and the
      // delay also follows the final failed attempt.
      for (int retries = 0; retries <= maxRetries; retries++)
      {
        var result = func();
        if (result.HasValue)
        {
          return result;
        }

        await Task.Delay(retryDelayInMs);
      }

      return Option.None<T>();
    }

    public static async Task<Option<T,TE>> RetryAsync<T,TE>(this Func<Option<T,TE>> func, int maxRetries, int retryDelayInMs = 500)
    {
      if (func == null)
      {
        throw new ArgumentNullException("func");
      }
     
      int retries = 0;
      var lastError = default(TE);

      while (retries <= maxRetries)
      {
        var result = func();
        if (result.HasValue)
        {
          return result;
        }

        lastError = result.GetError().ValueOrFailure();
        await Task.Delay(retryDelayInMs);

        retries++;
      }

      // A negative maxRetries skips the loop, so the result is None carrying default(TE).
      return Option.None<T, TE>(lastError);
    }
  }
}
