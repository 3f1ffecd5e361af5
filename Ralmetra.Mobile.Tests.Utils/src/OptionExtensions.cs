/*
 * Test assertions on Optional values: whether an option holds any value, by mapping Some to true
 * with None falling back to false, and whether it holds exactly the given reference.
 */
using NUnit.Framework;
using Optional;

namespace Ralmetra.Mobile.Tests.Utils {
    public static class OptionExtensions {
        public static void AssertWithValue<T>(this Option<T> option) => Assert.IsTrue(option.Map(_ => true).ValueOr(false));
        public static void AssertWithoutValue<T>(this Option<T> option) => Assert.IsFalse(option.Map(_ => true).ValueOr(false));
        public static void AssertHasValue<T>(this Option<T> option, T value) where T : class => Assert.IsTrue(option.Map(v => ReferenceEquals(v, value)).ValueOr(false));
    }
}
