/*
 * Declares the device activation step as a parallax screen. ActivateDevice takes the device info.
 * The error title and message are Options, so a view can tell no error apart from an empty string.
 */
using System.Windows.Input;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Shelf.Kindle.Activation
{
    public interface IDeviceActivationViewModel : IParallaxScreen, IParallaxResponsiveScreen
    {
        KindleViewState ViewState { get; }
        ICommand ContactSupportCommand { get; }
        void ActivateDevice(IKindleDeviceInfo kindleDeviceInfo);
        Option<string> ErrorTitle { get; }
        Option<string> ErrorMessage { get; }
        void ShowActivationError(string errorTitle, string errorMessage);
    }
}
