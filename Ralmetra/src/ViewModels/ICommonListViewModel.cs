/*
 * Declares what shelf lists share: account settings, a view-type toggle, pull-to-refresh, and the
 * ListTheme used for styling.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Theme;

namespace Ralmetra.ViewModels
{
    public interface ICommonListViewModel: INotifyPropertyChanged
    {
        IAccountSettings AccountSettings { get; }
        ICommand ToggleShelfViewTypeCommand { get; }
        ICommand RefreshShelfCommand { get; }
        bool IsRefreshing { get; }
        ListTheme ListTheme { get; }
    }
}
