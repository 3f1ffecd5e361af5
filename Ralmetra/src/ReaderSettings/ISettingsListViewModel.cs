/*
 * Declares a non-generic settings list with a title, the settings, a command and a stream for
 * returning to the basic settings, and a command for when navigation finishes. The generic variant
 * adds typed items.
 */
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.ReaderSettings
{
    public interface ISettingsListViewModel : INotifyPropertyChanged
    {
        string Title { get; }
        ICommand NavigateToBasicSettingsCommand { get; }
        ICommand OnNavigationFinishedCommand { get; }
        IObservable<Unit> NavigateToBasicSettingsStream { get; }
        IReaderSettings Settings { get; }
    }
}
