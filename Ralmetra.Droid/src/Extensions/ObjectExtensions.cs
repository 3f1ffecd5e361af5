/*
 * Writes a delegate into a caller's field through the ref parameter and throws when the value is
 * null. The receiver object is not used.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;

    #endregion

    public static class ObjectExtensions
    {
        public static void SetFuncProperty<T>(
            this object obj,
            ref Func<T> field,
            Func<T> value)
        {
            field = value ?? throw new ArgumentNullException("field is null");
        }
    }
}
