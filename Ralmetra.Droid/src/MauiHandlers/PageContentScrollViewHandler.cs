/*
 * Builds a page-content MauiScrollView from a themed context and style attribute, with no
 * overscroll effect, outline clipping and content stretched to fill the viewport, and stops its
 * descendants from taking focus.
 */
using Android.Content;
using Android.Views;
using AndroidX.Core.Widget;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Ralmetra.Droid.MauiHandlers
{
    /// <summary>
    /// Usuwanie pasków przewijania z widoku. (w połączeniu ze stylem z resources proper)
    /// </summary>
    public class PageContentScrollViewHandler : ScrollViewHandler
    {
        protected override MauiScrollView CreatePlatformView()
        {
            var mauiScrollView = new MauiScrollView(
                new ContextThemeWrapper(MauiContext.Context, Resource.Style.scrollViewTheme),
                null,
                Resource.Attribute.scrollViewStyle)
            {
                OverScrollMode = OverScrollMode.Never,
                ClipToOutline = true
            };

            mauiScrollView.FillViewport = true;
            // BlockDescendants keeps child views from receiving focus, so focus cannot move into
            // this scroll view's content.
            mauiScrollView.DescendantFocusability = DescendantFocusability.BlockDescendants;

            return mauiScrollView;
        }
    }
}
