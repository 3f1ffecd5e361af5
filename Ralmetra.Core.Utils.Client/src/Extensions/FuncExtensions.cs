/*
 * Curries two- and three-argument functions into chains of single-argument functions. For three
 * arguments it can also fix only the first argument, leaving a two-argument function. The null
 * check runs at conversion time, and the wrapped function runs only once the last argument is
 * supplied. For example, add.Curry()(2)(3) calls add(2, 3).
 */
using System;
using System.Linq.Expressions;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class FuncExtensions
    {
        public static Func<T1, Func<T2, TR>> Curry<T1, T2, TR>(this Func<T1, T2, TR> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            
            return t1 => t2 => func(t1, t2);
        }
        
        public static Func<T1, Func<T2, Func<T3, TR>>> Curry<T1, T2, T3, TR>(this Func<T1, T2, T3, TR> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            
            return t1 => t2 => t3 => func(t1, t2, t3);
        }
        
        public static Func<T1, Func<T2, T3, TR>> CurryFirst<T1, T2, T3, TR>(this Func<T1, T2, T3, TR> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            
            return t1 => (t2, t3) => func(t1, t2, t3);
        }
    }
}
