/*
 * Declares the main device bookshelf screen. It builds on the publication list and refresh
 * contracts and adds flags for the error, empty, transfer and configuration states. It also
 * carries commands for the device mode, information, filters and synchronising, plus child view
 * models for the empty view and the filter chips. OnBecomeActive is the hook the host calls when
 * the screen becomes active.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.Shelf.Kindle
{
    public interface IKindleBookshelfViewModel : IKindlePublicationListViewModel, IKindleCommonListViewModel, INotifyPropertyChanged, IDisposable
    {
        bool ShowErrorView { get; }
        ICommand ToggleKindleModeCommand { get; }
        ICommand OpenKindleInformationCommand { get; }
        ICommand OpenFiltersCommand { get; }
        bool CanShowKindleMode { get; }
        bool KindleModeEnabled { get; }
        bool ShowEmptyView { get; }
        string PublicationsLeftText { get; }
        ICommand SynchronizeCommand { get; }
        bool IsTransferring { get; }
        bool IsConfiguringDevice { get; }
        bool CanShowKindleFilters { get; }
        IKindleEmptyBookshelfViewModel EmptyBookshelfViewModel { get; }
        IKindleBookshelfChipsViewModel ChipsViewModel { get; }
        void OnBecomeActive();
    }
}
