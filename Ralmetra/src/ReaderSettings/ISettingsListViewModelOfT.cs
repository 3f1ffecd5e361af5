/*
 * Adds an observable collection of SettingsListViewItem<T> to the settings list contract.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ralmetra.ReaderSettings
{
    public interface ISettingsListViewModel<T> : ISettingsListViewModel, INotifyPropertyChanged
    {
        ObservableCollection<SettingsListViewItem<T>> Items { get; }
    }
}
