using System;
using System.Threading.Tasks;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Common.Extensions
{
    public static class OptionExtensions
    {
        /// <summary>Some of the three values only when all three are Some.</summary>
        public static Option<(T1, T2, T3)> Merge<T1, T2, T3>(this Option<T1> first, Option<T2> second, Option<T3> third) =>
            first.FlatMap(a => second.FlatMap(b => third.Map(c => (a, b, c))));

        /// <summary>Awaits the action on the value; with no value nothing runs.</summary>
        public static async Task MatchSomeAsync<T>(this Option<T> option, Func<T, Task> some)
        {
            if (option.HasValue)
            {
                await some(option.ValueOrFailure());
            }
        }

        /// <summary>The option the function gives for the value (flattened); None when there is no value.</summary>
        public static async Task<Option<TR>> MapAsync<T, TR>(this Option<T> option, Func<T, Task<Option<TR>>> some)
        {
            return option.HasValue ? await some(option.ValueOrFailure()) : Option.None<TR>();
        }

        public static async Task MatchAsync<T>(this Option<T> option, Func<T, Task> some, Action none)
        {
            if (option.HasValue)
            {
                await some(option.ValueOrFailure());
            }
            else
            {
                none();
            }
        }

        /// <summary>Awaits the action on the value, or runs the other one on the error.</summary>
        public static async Task MatchAsync<T, TE>(this Option<T, TE> option, Func<T, Task> some, Action<TE> none)
        {
            if (option.HasValue)
            {
                await some(option.ValueOrFailure());
            }
            else
            {
                option.MatchNone(none);
            }
        }
    }
}
