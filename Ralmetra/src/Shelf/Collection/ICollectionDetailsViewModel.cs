/*
 * Declares the view model for one shelf's publication list. A shelf is loaded by its id, or the
 * trash through LoadTrash. Back navigation is exposed both as a command and as a stream of
 * requests that a view can subscribe to.
 */
using System;
using System.Reactive;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.ViewModels;
using Optional;

namespace Ralmetra.Shelf.Collection
{
    public interface ICollectionDetailsViewModel : IPublicationListViewModel, ICommonListViewModel
    {
        void SelectPublications(Guid shelfId);
        void LoadShelf(Guid shelfId);
        void Clear();
        Option<IShelf> Shelf { get; }
        IObservable<Unit> GoBackRequestStream { get; }
        System.Windows.Input.ICommand GoBackCommand { get; }
        string Name { get; }
        void LoadTrash();
        CollectionViewType ViewType { get; }
        string EmptyListMessage { get; }
        bool LoadDataInProgress { get; }
        bool CanShowEmptyMessage { get; }
    }
}
