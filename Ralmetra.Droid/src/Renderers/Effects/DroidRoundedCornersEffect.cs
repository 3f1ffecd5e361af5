/*
 * Replaces a view's background with a solid-color GradientDrawable whose corners are rounded from
 * a Thickness, converted to device units through the view's context.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.Effects
{
    internal class DroidRoundedCornersEffect
    {
        public static void Attach(View view, Color backgroundColor, Thickness cornerRadius)
        {
            var gd = new GradientDrawable();
            var radius = cornerRadius.ToAndroid(view.Context);
            // SetCornerRadii takes four x/y pairs, ordered top-left, top-right, bottom-right,
            // bottom-left. Left, Top, Right and Bottom fill those corners in turn, each used for
            // both x and y. For example, Thickness(8,0,0,8) rounds only the top-left and
            // bottom-left corners.
            var outerRadii = new[]
            {
                (float)radius.Left, (float)radius.Left,
                (float)radius.Top, (float)radius.Top,
                (float)radius.Right, (float)radius.Right,
                (float)radius.Bottom, (float)radius.Bottom
            };
            gd.SetCornerRadii(outerRadii);
            gd.SetColor(backgroundColor.ToAndroid());
            view.SetBackground(gd);
        }
    }
}
