using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Tests.Utils {
    internal static class EnumerableExtensions {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
            foreach (var item in items) {
                action(item);
            }
        }
    }
}
