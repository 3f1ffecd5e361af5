/*
 * Reads the member name from a lambda selector such as x => x.Name. When the body is a
 * UnaryExpression, as with a value-type property boxed to object, it is unwrapped once before the
 * member is read. Any other body shape throws ArgumentException. The parameterless overload wraps
 * its body in a lambda with a dummy object parameter so the same logic applies.
 */
using System;
using System.Linq.Expressions;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class Expressions
    {
        public static string GetPropertyName<TType, TProperty>(this Expression<Func<TType, TProperty>> propertySelector)
        {
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression == null)
            {
                var convert = propertySelector.Body as UnaryExpression;
                if (convert == null)
                {
                    throw new ArgumentException(nameof(propertySelector));
                }
                
                memberExpression = convert.Operand as MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException(nameof(propertySelector));
                }
            }

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// The same for a selector with no parameter, () =&gt; Prop.
        /// </summary>
        public static string GetPropertyName<TProperty>(this Expression<Func<TProperty>> propertySelector) =>
            Expression.Lambda<Func<object, TProperty>>(propertySelector.Body, Expression.Parameter(typeof(object))).GetPropertyName();
    }
}
