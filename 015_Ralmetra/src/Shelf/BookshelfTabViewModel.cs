using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf.Collection;
using Prism.Commands;
using Prism.Mvvm;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The shelves tab: the bookshelf, with a collection's details (or the trash, or the choice of
    /// titles for a collection) shown over it when the bookshelf asks for them. Back closes the
    /// details first; otherwise the tabs controller handles it.
    /// </summary>
    public class BookshelfTabViewModel : BindableBase, IBookshelfTabViewModel, IDisposable
    {
        private readonly IContainer _container;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private bool _showCollectionDetailsView;
        private bool _shouldAnimate;

        public BookshelfTabViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            Bookshelf = container.Resolve<IBookshelfViewModel>();
            CollectionDetails = container.Resolve<ICollectionDetailsViewModel>();
            OnFinishCollectionDetailsAnimationCommand = new DelegateCommand(OnFinishCollectionDetailsAnimation);

            _subscriptions.Add(Bookshelf.CollectionSelectedStream.Subscribe(shelfId => OpenDetails(() => CollectionDetails.LoadShelf(shelfId))));
            _subscriptions.Add(Bookshelf.TrashSelectedStream.Subscribe(_ => OpenDetails(CollectionDetails.LoadTrash)));
            _subscriptions.Add(Bookshelf.SelectPublicationToCollectionStream.Subscribe(shelfId => OpenDetails(() => CollectionDetails.SelectPublications(shelfId))));
            _subscriptions.Add(CollectionDetails.GoBackRequestStream.Subscribe(_ => CloseDetails()));
        }

        public IBookshelfViewModel Bookshelf { get; }

        public ICollectionDetailsViewModel CollectionDetails { get; }

        public ICommand OnFinishCollectionDetailsAnimationCommand { get; }

        public bool ShowCollectionDetailsView
        {
            get => _showCollectionDetailsView;
            set => SetProperty(ref _showCollectionDetailsView, value);
        }

        public bool ShouldAnimate
        {
            get => _shouldAnimate;
            private set => SetProperty(ref _shouldAnimate, value);
        }

        public void OnBecomeActive() => Bookshelf.OnBecomeActive();

        public bool OnBackButtonPressed()
        {
            if (ShowCollectionDetailsView)
            {
                CloseDetails();
                return true;
            }

            return _container.Resolve<IMainScreenTabsController>().GoBack();
        }

        private void OpenDetails(Action load)
        {
            load();
            ShouldAnimate = true;
            ShowCollectionDetailsView = true;
        }

        private void CloseDetails()
        {
            ShouldAnimate = true;
            ShowCollectionDetailsView = false;
        }

        /// <summary>
        /// Once the details have slid away, they drop their list.
        /// </summary>
        private void OnFinishCollectionDetailsAnimation()
        {
            ShouldAnimate = false;
            if (!ShowCollectionDetailsView)
            {
                CollectionDetails.Clear();
                Bookshelf.OnResume();
            }
        }

        public void Dispose() => _subscriptions.Dispose();
    }
}
