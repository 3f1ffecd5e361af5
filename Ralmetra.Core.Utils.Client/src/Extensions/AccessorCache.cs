using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    /// <summary>
    /// Compiles a property selector of T once and hands out the compiled getter afterwards.
    /// </summary>
    public static class AccessorCache<T>
    {
        private static readonly ConcurrentDictionary<(string, Type), Delegate> Getters =
            new ConcurrentDictionary<(string, Type), Delegate>();

        public static Func<T, TProperty> LookupGet<TProperty>(Expression<Func<T, TProperty>> propertySelector, out string propertyName)
        {
            propertyName = propertySelector.GetPropertyName();
            return (Func<T, TProperty>)Getters.GetOrAdd((propertyName, typeof(TProperty)), _ => propertySelector.Compile());
        }
    }
}
