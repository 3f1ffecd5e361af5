using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.TextFragment;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// The bookmarks or quotes tab of one book: its fragments not marked removed, in reading order,
    /// read again whenever text fragments change.
    /// </summary>
    public abstract class TextFragmentListViewModel<TItem> : BindableBase, IBaseTocListModel<TItem>, IViewerTab, IDisposable
        where TItem : ITextFragmentItemModel
    {
        protected readonly Guid PublicationId;
        protected readonly IRealmFactory RealmFactory;
        private readonly IPublicationNotificationService _notificationService;
        private readonly ISubject<TItem> _itemSelectedStream = new Subject<TItem>();
        private readonly SerialDisposable _changes = new SerialDisposable();

        protected TextFragmentListViewModel(Guid publicationId, IPublicationNotificationService notificationService, IRealmFactory realmFactory, ITextFragmentService textFragmentService)
        {
            PublicationId = publicationId;
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            RealmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
            ItemSelectedCommand = new DelegateCommand<TItem>(_itemSelectedStream.OnNext);
            RemoveTextFragmentCommand = new DelegateCommand<TItem>(item =>
            {
                textFragmentService.MarkTextFragmentAsRemoved(PublicationId, item.LocalId);
                Reload();
            });
        }

        public IObservable<TItem> ItemSelectedStream => _itemSelectedStream.AsObservable();

        private IEnumerable<TItem> _items = Enumerable.Empty<TItem>();
        public IEnumerable<TItem> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public ICommand ItemSelectedCommand { get; }
        public ICommand RemoveTextFragmentCommand { get; }

        public void Init()
        {
            _changes.Disposable = _notificationService.TextFragmentsChangedStream.Subscribe(_ => Reload());
            Reload();
        }

        /// <summary>
        /// The items in a new observable collection, as the platform's list takes them.
        /// </summary>
        protected void Reload() => Items = new ObservableCollection<TItem>(ReadItems().OrderBy(i => i.Position));

        /// <summary>
        /// This book's fragments of the tab's kind that are not marked removed.
        /// </summary>
        protected abstract IEnumerable<TItem> ReadItems();

        public void Dispose() => _changes.Dispose();
    }
}
