using Microsoft.Maui.Hosting;
using Ralmetra.Controls;
using Ralmetra.Droid.MauiHandlers.Player;
using Ralmetra.Droid.MauiHandlers.Viewer;

namespace Ralmetra.Droid
{
    /// <summary>
    /// The app's MAUI program: the handlers that draw the app's own lists, registered as a MAUI
    /// program registers them. RalmetraApplication creates it when the process starts.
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
            });
            return builder.Build();
        }
    }
}
