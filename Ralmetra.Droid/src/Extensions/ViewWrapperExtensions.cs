using Optional;
using Ralmetra.Controls;
using View = Microsoft.Maui.Controls.View;

namespace Ralmetra.Droid.Extensions
{
    public static class ViewWrapperExtensions
    {
        /// <summary>
        /// The MAUI view a hint can anchor on: the wrapper itself when it is that view, else the
        /// view it stands for; None when it names none.
        /// </summary>
        public static Option<View> ToView(this IViewWrapper wrapper) => wrapper.View.SomeNotNull();
    }
}
