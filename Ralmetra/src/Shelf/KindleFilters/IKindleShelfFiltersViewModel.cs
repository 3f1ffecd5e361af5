/*
 * Declares the disposable device-shelf filter sheet with four toggles: new, removed from device,
 * loaded on device and preparing. It also has a close command.
 */
using System;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;


namespace Ralmetra.Shelf.KindleFilters
{
    public interface IKindleShelfFiltersViewModel : IDisposable
    {
        ICommand CloseCommand { get; }
        IKindleShelfFilterModel NewFilter { get; }
        IKindleShelfFilterModel RemovedFromDeviceFilter { get; }
        IKindleShelfFilterModel LoadedOnDeviceFilter { get; }
        IKindleShelfFilterModel InPreparingFilter { get; }
    }
}
