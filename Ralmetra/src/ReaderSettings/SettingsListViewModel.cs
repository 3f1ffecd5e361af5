using System.Linq;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.ViewModels;
using Prism.Commands;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// Base of the reader settings lists (font, margins, line spacing, alignment): the list's
    /// values, the chosen one (a subclass applies a new choice in OnSelectedItemChanged), and the
    /// way back to the main reader settings.
    /// </summary>
    public abstract class SettingsListViewModel<T> : ViewModelBase, ISettingsListViewModel<T>
    {
        private readonly ISubject<Unit> _navigateToBasicSettings = new Subject<Unit>();
        private ObservableCollection<SettingsListViewItem<T>> _items = new ObservableCollection<SettingsListViewItem<T>>();
        protected SettingsListViewItem<T> _selectedItem;

        protected SettingsListViewModel(IContainer container, IReaderSettings readerSettings)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            Settings = readerSettings ?? throw new ArgumentNullException(nameof(readerSettings));
            NavigateToBasicSettingsCommand = new DelegateCommand(() => _navigateToBasicSettings.OnNext(Unit.Default));
            OnNavigationFinishedCommand = new DelegateCommand(() => RaisePropertyChanged(nameof(SelectedItem)));
        }

        public abstract string Title { get; }

        public IReaderSettings Settings { get; }

        /// <summary>
        /// Asks for the main reader settings again.
        /// </summary>
        public ICommand NavigateToBasicSettingsCommand { get; }

        /// <summary>
        /// Once the list has slid in, the list is told its chosen value again, so it shows it.
        /// </summary>
        public ICommand OnNavigationFinishedCommand { get; }

        public IObservable<Unit> NavigateToBasicSettingsStream => _navigateToBasicSettings.AsObservable();

        public ObservableCollection<SettingsListViewItem<T>> Items
        {
            get => _items;
            protected set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// The chosen value; choosing another one applies it.
        /// </summary>
        public SettingsListViewItem<T> SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value != null && SetProperty(ref _selectedItem, value))
                {
                    OnSelectedItemChanged(value);
                }
            }
        }

        protected abstract void OnSelectedItemChanged(SettingsListViewItem<T> selectedItem);

        /// <summary>
        /// Lists the values with the current one chosen, without applying it again.
        /// </summary>
        protected void ShowValues(IEnumerable<T> values, T current)
        {
            var items = values.Select(value => new SettingsListViewItem<T>(value) { IsSelected = Equals(value, current) }).ToList();
            _selectedItem = items.FirstOrDefault(item => item.IsSelected);
            Items = new ObservableCollection<SettingsListViewItem<T>>(items);
        }

        /// <summary>
        /// Marks exactly the items of the chosen value.
        /// </summary>
        protected void MarkChosen(T value)
        {
            foreach (var item in Items)
            {
                item.IsSelected = Equals(item.Value, value);
            }
        }
    }
}
