using System;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The shelves tab of the main screen: its binding context is the tab's view model, and it shows
    /// the bookshelf page bound to the tab's bookshelf. The view model (with the bookshelf and the
    /// Kindle shelf behind it) is made the first time the tab becomes the tabbed page's current one,
    /// before the main screen tells it that it was navigated to.
    /// </summary>
    public class BookshelfTabView : MainScreenTabPage
    {
        private readonly Func<IBookshelfTabViewModel> _viewModel;
        private bool _viewModelMade;

        public BookshelfTabView(Func<IBookshelfTabViewModel> viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            Bookshelf = new BookshelfView();
            Bookshelf.SetBinding(BindingContextProperty, nameof(IBookshelfTabViewModel.Bookshelf));
            Content = Bookshelf;
        }

        public BookshelfView Bookshelf { get; }

        /// <summary>
        /// The tab's page joins its tabbed page after this view joined the page.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Page page)
            {
                page.ParentChanged += OnPageParentChanged;
            }
        }

        private void OnPageParentChanged(object sender, EventArgs e)
        {
            var page = (Page)sender;
            if (page.Parent is TabbedPage tabs)
            {
                tabs.CurrentPageChanged += (_, _) =>
                {
                    if (tabs.CurrentPage == page && !_viewModelMade)
                    {
                        _viewModelMade = true;
                        BindingContext = _viewModel();
                    }
                };
            }
        }
    }
}
