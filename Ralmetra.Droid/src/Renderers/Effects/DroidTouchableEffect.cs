/*
 * Sets the view's background to the theme's selectableItemBackground resource, the platform's
 * standard touch-feedback drawable.
 */
using Android.Content.Res;
using Android.Views;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.Effects
{
    internal class DroidTouchableEffect
    {
        public static void Attach(View view, Color touchableColor, Color backgroundColor)
        {
            var attribResArray = new[] { global::Android.Resource.Attribute.SelectableItemBackground };
            TypedArray selectableItemBackground = view.Context.ObtainStyledAttributes(attribResArray);
            // Index 0 is the only attribute requested, and 0 is returned when it has no resource
            // id.
            int res = selectableItemBackground.GetResourceId(0, 0);
            view.SetBackgroundResource(res);
        }
    }
}
