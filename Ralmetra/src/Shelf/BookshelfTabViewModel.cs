using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Events.MainView;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Collection;
using Ralmetra.ViewModels;
using Prism.Commands;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// The shelves tab: the bookshelf, with a collection's details (or the trash, or the choice of
    /// titles for a collection) shown over it when the bookshelf asks for them. Back closes the
    /// details first; otherwise the tabs controller handles it. Each time the tab becomes active,
    /// the bookshelf reads its lists again and the app hears that the bookshelf was opened.
    /// </summary>
    public class BookshelfTabViewModel : MainScreenItemViewModel, IBookshelfTabViewModel, IBackNavigationAware, IDisposable
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private bool _showCollectionDetailsView;
        private bool _shouldAnimate;

        public BookshelfTabViewModel(IContainer container) : base(container)
        {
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

        protected override MainScreenTab Tab => MainScreenTab.Shelves;

        public override void OnBecomeActive()
        {
            base.OnBecomeActive();
            Bookshelf.OnBecomeActive();
            Bookshelf.KindleBookshelfViewModel.OnBecomeActive();
            MainViewEvents.BookShelfOpened.Publish();
        }

        public override bool OnBackButtonPressed()
        {
            if (ShowCollectionDetailsView)
            {
                CloseDetails();
                return true;
            }

            return base.OnBackButtonPressed();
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
