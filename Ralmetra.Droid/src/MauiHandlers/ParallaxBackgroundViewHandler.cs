/*
 * Creates a ParallaxBackgroundScrollView in place of a plain MauiScrollView. It uses the same
 * theme, style attribute, no-overscroll setting, outline clipping, fill-viewport and horizontal
 * orientation as the other scroll handlers, then strips scrollbars and overscroll from its first
 * child.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Ralmetra.Droid.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;

namespace Ralmetra.Droid.MauiHandlers
{
    /// <summary>
    /// Usuwanie pasków przewijania z widoku. (w połączeniu ze stylem z resources proper)
    /// </summary>
    public class ParallaxBackgroundViewHandler : ScrollViewHandler
    {
        protected override MauiScrollView CreatePlatformView()
        {
            MauiScrollView mauiScrollView = new ParallaxBackgroundScrollView(new ContextThemeWrapper(MauiContext.Context, Resource.Style.scrollViewTheme), null, Resource.Attribute.scrollViewStyle)
            {
                OverScrollMode = OverScrollMode.Never,
                ClipToOutline = true
            };

            mauiScrollView.FillViewport = true;
            mauiScrollView.SetOrientation(Microsoft.Maui.ScrollOrientation.Horizontal);

            // The child is cast directly, so a child that is not a HorizontalScrollView throws; a
            // missing child gives null and the flags are skipped.
            var child = (HorizontalScrollView)mauiScrollView.GetChildAt(0);
            if (child != null)
            {
                //trzeba wszystkie flagi wyłączyć, bo pokazuje pasek największej dostępnej kontrolki
                child.VerticalScrollBarEnabled = false;
                child.HorizontalScrollBarEnabled = false;
                child.OverScrollMode = OverScrollMode.Never;
            }

            return mauiScrollView;
        }
    }
}
