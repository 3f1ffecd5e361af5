/*
 * Tests whether a renderer's ElementChangedEventArgs carries a new or an old element. Both public
 * methods delegate to one private helper, which applies a property selector and reports whether
 * its result is non-null.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using Optional;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    #endregion

    public static class EventArgsExtensions
    {
        #region Methods

        public static bool HasNewElement<TElement>(this ElementChangedEventArgs<TElement> args) where TElement : class
        {
            return args.HasNonNullPropertyValue(x => x.NewElement);
        }

        public static bool HasOldElement<TElement>(this ElementChangedEventArgs<TElement> args) where TElement : class
        {
            return args.HasNonNullPropertyValue(x => x.OldElement);
        }

        /// <summary>
        /// Throws on null args or selector. The EventArgs constraint types the selector to the
        /// exact args class.
        /// </summary>
        private static bool HasNonNullPropertyValue<TEventArgs>(this TEventArgs args, Func<TEventArgs, object> selector) where TEventArgs : EventArgs
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            // A non-null value becomes Some, which maps to true. A null becomes None, which maps
            // to false.
            return selector(args).SomeNotNull().Map(_ => true).ValueOr(false);
        }

        #endregion
    }
}
