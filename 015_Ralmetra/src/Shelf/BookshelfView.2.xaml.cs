using System;
using Ralmetra.Mobile;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.UI.Theme;
using Ralmetra.Mobile.UI.Theme.Colors;
using Ralmetra.Shelf.BooksView.PlaceholderView.Banners;
using Ralmetra.Shelf.Categories;
using Ralmetra.Shelf.OnBoarding;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Ralmetra.Shelf;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
{
    private sealed partial class ViewState
    {
        /// <summary>
        /// The constructor does no work of its own, so any field initializers are the only setup a
        /// new instance receives.
        /// </summary>
        public ViewState()
        {
        }
    }
}
