/*
 * Declares the pull-to-refresh pair shared by device shelf lists: a refreshing flag and its
 * command.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.Shelf.Kindle
{
    public interface IKindleCommonListViewModel : INotifyPropertyChanged, IDisposable
    {
        bool IsRefreshing { get; }
        ICommand RefreshShelfCommand { get; }
    }
}
