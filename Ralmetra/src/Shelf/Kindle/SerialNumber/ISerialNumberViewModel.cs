/*
 * Declares the serial number step. SerialNumber is two-way bindable, and SetPath takes a path
 * string, the same type PickDirectoryStream emits. Device info leaves on two streams, one toward
 * activation and one toward adding the device. ErrorMessage is an Option, so no error differs from
 * empty text.
 */
using System;
using System.Windows.Input;
using Optional;
using Ralmetra.Controls;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Shelf.Kindle.SerialNumber
{
    public interface ISerialNumberViewModel : IParallaxScreen, IParallaxResponsiveScreen
    {
        string SerialNumber { get; set; }
        Option<string> ErrorMessage { get; }
        int ViewIndex { get; }
        KindleViewState ViewState { get; }
        ICommand ShowInstructionsCommand { get; }
        ICommand DetectSerialNumberCommand { get; }
        ICommand ButtonClickCommand { get; }
        void SetPath(string path);
        IObservable<IKindleDeviceInfo> ActivateDeviceRequestStream { get; }
        IObservable<IKindleDeviceInfo> AddKindleDeviceRequestStream { get; }
    }
}
