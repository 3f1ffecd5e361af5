using System;

namespace Ralmetra.Mobile.IoC
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The usual name of a parameter of this type: the type name without generic arity, first
        /// letter lower case (Realm -> realm).
        /// </summary>
        public static string ToParameterName(this Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }

            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
