using Microsoft.Maui.Controls;
using Ralmetra.Controls;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The shelves tab of the main screen: its binding context is the tab's view model, and it shows
    /// the bookshelf page bound to the tab's bookshelf.
    /// </summary>
    public class BookshelfTabView : MainScreenTabPage
    {
        public BookshelfTabView()
        {
            Bookshelf = new BookshelfView();
            Bookshelf.SetBinding(BindingContextProperty, nameof(IBookshelfTabViewModel.Bookshelf));
            Content = Bookshelf;
        }

        public BookshelfView Bookshelf { get; }
    }
}
