/*
 * Declares the add-device step: device info comes in through SetKindleDeviceInfo, and activation
 * requests go out on an observable stream.
 */
using System;
using System.Windows.Input;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Shelf.Kindle.AddKindleDevice
{
    public interface IAddKindleDeviceViewModel
    {
        ICommand AddDeviceCommand { get; }
        IObservable<IKindleDeviceInfo> ActivateDeviceRequestStream { get; }
        void SetKindleDeviceInfo(IKindleDeviceInfo kindleDeviceInfo);
    }
}
