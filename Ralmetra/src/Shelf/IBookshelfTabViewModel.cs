/*
 * Pairs the bookshelf and collection details view models. It adds flags for showing the details
 * and for animating, a command for when the details animation finishes, and a back-press handler
 * that returns a bool.
 */
using System.Windows.Input;
using Ralmetra.Shelf.Collection;

namespace Ralmetra.Shelf
{
    public interface IBookshelfTabViewModel
    {
        IBookshelfViewModel Bookshelf { get; }
        ICollectionDetailsViewModel CollectionDetails { get; }
        ICommand OnFinishCollectionDetailsAnimationCommand { get; }
        bool ShowCollectionDetailsView { get; }
        bool ShouldAnimate { get; }
        bool OnBackButtonPressed();
    }
}
