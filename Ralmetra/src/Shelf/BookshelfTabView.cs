using System;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Converters;
using Ralmetra.Shelf.Collection;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The shelves tab of the main screen: its binding context is the tab's view model, and it shows
    /// the bookshelf page bound to the tab's bookshelf. The view model (with the bookshelf and the
    /// Kindle shelf behind it) is made the first time the tab becomes the tabbed page's current one,
    /// before the main screen tells it that it was navigated to. A collection's details (or the trash)
    /// slide in over the bookshelf while the view model shows them.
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
            Bookshelf.SetBinding(IsVisibleProperty, new Binding($"{nameof(BindingContext)}.{nameof(IBookshelfTabViewModel.ShowCollectionDetailsView)}", converter: new InvertedBooleanValueConverter(), source: this));
            CollectionDetails = new CollectionDetailsView();
            CollectionDetails.SetBinding(BindingContextProperty, nameof(IBookshelfTabViewModel.CollectionDetails));
            CollectionDetails.SetBinding(IsVisibleProperty, new Binding($"{nameof(BindingContext)}.{nameof(IBookshelfTabViewModel.ShowCollectionDetailsView)}", source: this));
            CollectionDetails.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IsVisible))
                {
                    SlideCollectionDetails();
                }
            };
            Content = new Grid { Children = { Bookshelf, CollectionDetails } };
        }

        public BookshelfView Bookshelf { get; }

        public CollectionDetailsView CollectionDetails { get; }

        /// <summary>
        /// Shown details slide in from the side (where the platform draws them); once they are in,
        /// or gone, the view model hears that the animation finished.
        /// </summary>
        private async void SlideCollectionDetails()
        {
            if (BindingContext is not IBookshelfTabViewModel viewModel)
            {
                return;
            }

            if (viewModel.ShouldAnimate && CollectionDetails.IsVisible && CollectionDetails.Handler != null)
            {
                CollectionDetails.TranslationX = Width;
                await CollectionDetails.TranslateTo(0, 0);
            }

            viewModel.OnFinishCollectionDetailsAnimationCommand.Execute(null);
        }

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
