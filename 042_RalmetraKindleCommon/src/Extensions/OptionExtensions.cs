using Optional;

namespace Ralmetra.Kindle.Common.Extensions
{
    public static class OptionExtensions
    {
        /// <summary>Some of the three values only when all three are Some.</summary>
        public static Option<(T1, T2, T3)> Merge<T1, T2, T3>(this Option<T1> first, Option<T2> second, Option<T3> third) =>
            first.FlatMap(a => second.FlatMap(b => third.Map(c => (a, b, c))));
    }
}
