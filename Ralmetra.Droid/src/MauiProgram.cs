using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.MauiHandlers;
using Ralmetra.Droid.MauiHandlers.Player;
using Ralmetra.Droid.MauiHandlers.Viewer;
using Ralmetra.Droid.Renderers.Effects;

namespace Ralmetra.Droid
{
    /// <summary>
    /// The app's MAUI program: the handlers that draw the app's own controls and the platform
    /// effects of its routing effects, registered as a MAUI program registers them.
    /// RalmetraApplication creates it when the process starts.
    /// </summary>
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<EbookChapterListView, EbookChapterListViewHandler>();
                handlers.AddHandler<EbookBookmarkListView, EbookBookmarkListViewHandler>();
                handlers.AddHandler<EbookQuoteListView, EbookQuoteListViewHandler>();
                handlers.AddHandler<ViewerListView, SearchViewerListViewHandler>();
                handlers.AddHandler<AudioChapterListView, AudioChapterListViewHandler>();
                handlers.AddHandler<AudioBookmarkListView, AudioBookmarkListViewHandler>();
                handlers.AddHandler<ImageButton, ImageButtonHandler>();
                handlers.AddHandler<RoundedButton, RoundedButtonHandler>();
                handlers.AddHandler<TintedImage, TintedImageHandler>();
                handlers.AddHandler<SimpleLabel, SimpleLabelHandler>();
                handlers.AddHandler<Ralmetra.Controls.Search, SearchHandler>();
                handlers.AddHandler<TappableView, TappableViewHandler>();
                handlers.AddHandler<ResponsiveContentView, ResponsiveContentViewHandler>();
                handlers.AddHandler<PlaybackCover, PlaybackCoverHandler>();
                handlers.AddHandler<Microsoft.Maui.Controls.ActivityIndicator, CustomActivityIndicatorHandler>();
                handlers.AddHandler<CustomScrollView, CustomScrollViewHandler>();
                handlers.AddHandler<NoBarsScrollView, NoBarsScrollViewHandler>();
                handlers.AddHandler<PageContentScrollView, PageContentScrollViewHandler>();
                handlers.AddHandler<HorizontalPanScrollView, HorizontalPanScrollViewHandler>();
                handlers.AddHandler<ParallaxBackgroundView, ParallaxBackgroundViewHandler>();
                handlers.AddHandler<ParallaxView, ParallaxViewHandler>();
                handlers.AddHandler<DashboardLastReadPublicationHorizontalListView, DashboardLastReadPublicationHorizontalListViewHandler>();
                handlers.AddHandler<DashboardPersonalizedPublicationListView, DashboardPersonalizedPublicationListViewHandler>();
            });
            builder.ConfigureEffects(effects =>
            {
                effects.Add<AutofillEffect, AutofillPlatformEffect>();
                effects.Add<IgnoredForAccessibilityEffect, IgnoredForAccessibilityPlatformEffect>();
                effects.Add<KeyboardDismissEffect, KeyboardDismissPlatformEffect>();
                effects.Add<NoOverScrollEffect, NoOverScrollPlatformEffect>();
                effects.Add<TouchReactiveEffect, TouchablePlatformEffect>();
            });
            return builder.Build();
        }
    }
}
