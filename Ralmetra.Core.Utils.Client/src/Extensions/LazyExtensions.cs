/*
 * Runs an action on a Lazy's value only if the value has already been created, and returns whether
 * it ran. Checking this way never triggers the value factory.
 */
using System;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class LazyExtensions
    {
        public static bool ActionIfValueIsCreated<T>(this Lazy<T> lazy, Action<T> action)
        {
            if (lazy == null)
            {
                throw new ArgumentNullException(nameof(lazy));
            }
            
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (!lazy.IsValueCreated)
            {
                return false;
            }
            
            action(lazy.Value);
                
            return true;
        }
    }
}
