/*
 * Adds a disposable to a collection and returns it unchanged, so creating it and registering it
 * for later bulk disposal fit in one expression.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class DisposableExtensions
    {
        public static T DisposeWith<T>(this T disposable, ICollection<IDisposable> container) where T: IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
