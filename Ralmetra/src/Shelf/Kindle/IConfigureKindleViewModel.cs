/*
 * Declares the host of the device setup flow, which owns one view model per setup step. ViewIndex
 * and StepDescription describe the step currently on screen. Its seven step view models line up
 * with the seven KindleSubMenuKind values, so a new step usually needs an entry in both.
 */
using System.Windows.Input;
using Ralmetra.Shelf.Kindle.ConnectKindle;
using Ralmetra.Shelf.Kindle.PickDirectory;
using Ralmetra.Shelf.Kindle.SerialNumber;
using Ralmetra.Shelf.Kindle.Activation;
using Ralmetra.Shelf.Kindle.DeviceRecycle;
using Ralmetra.Shelf.Kindle.CheckConnection;
using Ralmetra.Shelf.Kindle.AddKindleDevice;

namespace Ralmetra.Shelf.Kindle
{
    public interface IConfigureKindleViewModel
    {
        ICommand CloseViewCommand { get; }
        int ViewIndex { get; }
        string StepDescription { get; }
        IConnectKindleViewModel ConnectKindleViewModel { get; }
        IPickDirectoryViewModel PickDirectoryViewModel { get; }
        ISerialNumberViewModel SerialNumberViewModel { get; }
        IDeviceActivationViewModel DeviceActivationViewModel { get; }
        IDeviceRecycleViewModel DeviceRecycleViewModel { get; }
        ICheckConnectionViewModel CheckConnectionViewModel { get; }
        IAddKindleDeviceViewModel AddKindleDeviceViewModel { get; }
    }
}
