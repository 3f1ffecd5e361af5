/*
 * Declares the step that retries a device operation after connectivity returns, and the enum
 * naming which operation to repeat. SetupForRetry is the only member that takes the pending action
 * and its device info, so a caller supplies them there before RetryCommand has anything to repeat.
 */
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Kindle;
using Ralmetra.ViewModels;
using Prism.Navigation;

namespace Ralmetra.Shelf.Kindle.CheckConnection
{
    public enum NetworkRestoredKindleAction
    {
        ActivateDevice,
        RecycleDevice,
        RefreshUnlimitedState
    }
    public interface ICheckConnectionViewModel: 
        IViewModelBase, IParallaxScreen, IParallaxResponsiveScreen, System.IDisposable
    {
        KindleViewState ViewState { get; }
        ICommand RetryCommand { get; }
        string Message { get; }
        void SetupForRetry(NetworkRestoredKindleAction action, KindleDeviceInfo deviceInfo);
    }
}
