using Optional;
using Ralmetra.Controls;
using View = Microsoft.Maui.Controls.View;

namespace Ralmetra.Droid.Extensions
{
    public static class ViewWrapperExtensions
    {
        /// <summary>
        /// The MAUI view a hint can anchor on: the wrapper itself when it is that view; None when
        /// the wrapper only reports the visibility of a view it keeps to itself.
        /// </summary>
        public static Option<View> ToView(this IViewWrapper wrapper) => (wrapper as View).SomeNotNull();
    }
}
