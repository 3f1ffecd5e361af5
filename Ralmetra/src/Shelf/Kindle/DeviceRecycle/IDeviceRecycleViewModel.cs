/*
 * Declares the disposable device recycle screen. It takes an activation payload and reports its
 * current phase as a DeviceRecycleStep. The message about remaining recycles is an Option, so it
 * can be absent.
 */
using System.Windows.Input;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Kindle.Domain;
using Ralmetra.ViewModels;


namespace Ralmetra.Shelf.Kindle.DeviceRecycle
{
    public interface IDeviceRecycleViewModel : 
        IViewModelBase, IParallaxScreen, IParallaxResponsiveScreen, System.IDisposable
    {
        DeviceRecycleStep Step { get; }
        ICommand RecycleDeviceCommand { get; }
        Option<string> RecyclesLeftMessage { get; }
        void SetKindleActivationPayload(IKindleActivationPayload kindleActivationPayload);
    }
}
