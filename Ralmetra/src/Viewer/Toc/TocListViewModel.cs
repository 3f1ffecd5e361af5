using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// The contents tab: the book's chapters, each marked before, at or after the chapter being
    /// read, and the entry chosen by the reader on ItemSelectedStream.
    /// </summary>
    public class TocListViewModel : BindableBase, IBaseTocListModel<ViewerTocItemModel>, IViewerTab
    {
        private readonly ISubject<ViewerTocItemModel> _itemSelectedStream = new Subject<ViewerTocItemModel>();
        private ObservableCollection<ViewerTocItemModel> _items = new ObservableCollection<ViewerTocItemModel>();
        private Option<ViewerTocItemModel> _currentlyRead;

        public TocListViewModel(ViewerMode mode, Option<ViewerTocItemModel> currentlyRead)
        {
            Mode = mode;
            _currentlyRead = currentlyRead;
            ItemSelectedCommand = new DelegateCommand<ViewerTocItemModel>(_itemSelectedStream.OnNext);
        }

        public ViewerMode Mode { get; }

        public IObservable<ViewerTocItemModel> ItemSelectedStream => _itemSelectedStream.AsObservable();

        public ICommand ItemSelectedCommand { get; }

        public IEnumerable<ViewerTocItemModel> Items => _items;

        /// <summary>
        /// The entry of the chapter being read; None when the position is in no entry.
        /// </summary>
        public Option<ViewerTocItemModel> CurrentlyRead
        {
            get => _currentlyRead;
            set
            {
                SetProperty(ref _currentlyRead, value);
                MarkPositions();
            }
        }

        public void Update(IEnumerable<ViewerTocItemModel> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            _items = new ObservableCollection<ViewerTocItemModel>(items);
            MarkPositions();
            RaisePropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Tells the list to show the current entry again (the panel was hidden).
        /// </summary>
        public void ForceReload() => RaisePropertyChanged(nameof(CurrentlyRead));

        private void MarkPositions()
        {
            var current = _currentlyRead.Map(item => _items.IndexOf(item)).ValueOr(-1);
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].Position = current < 0 ? TocItemPosition.Default
                    : i < current ? TocItemPosition.BeforeCurrent
                    : i == current ? TocItemPosition.Current
                    : TocItemPosition.AfterCurrent;
            }
        }
    }
}
