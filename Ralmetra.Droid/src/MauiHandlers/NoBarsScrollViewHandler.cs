/*
 * Builds a horizontally scrolling MauiScrollView from a themed context and style attribute, with
 * no overscroll effect, outline clipping and content stretched to fill the viewport. It then turns
 * off both scrollbars and overscroll on its first child when one exists.
 */
using Android.Content;
using Android.Views;
using AndroidX.Core.Widget;
using Ralmetra.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;

namespace Ralmetra.Droid.MauiHandlers
{
    /// <summary>
    /// Usuwanie pasków przewijania z widoku. (w połączeniu ze stylem z resources proper)
    /// </summary>
    public class NoBarsScrollViewHandler : ScrollViewHandler
    {
        protected override MauiScrollView CreatePlatformView()
        {
            MauiScrollView mauiScrollView = new MauiScrollView(
                new ContextThemeWrapper(MauiContext.Context, Resource.Style.scrollViewTheme),
                null,
                Resource.Attribute.scrollViewStyle)
            {
                OverScrollMode = OverScrollMode.Never,
                ClipToOutline = true
            };

            mauiScrollView.FillViewport = true;
            mauiScrollView.SetOrientation(Microsoft.Maui.ScrollOrientation.Horizontal);

            // Looked up after SetOrientation, so it sees the child present once the horizontal
            // orientation is set; with no child the flags are skipped.
            mauiScrollView.GetChildAt(0)
                .SomeNotNull()
                .MatchSome(child =>
                {
                    //trzeba wszystkie flagi wyłączyć, bo pokazuje pasek największej dostępnej kontrolki
                    child.VerticalScrollBarEnabled = false;
                    child.HorizontalScrollBarEnabled = false;
                    child.OverScrollMode = OverScrollMode.Never;
                });


            return mauiScrollView;
        }
    }
}
