/*
 * Declares the first step of device setup as a parallax screen with a main button, an instructions
 * command and a sub-view index.
 */
using System.Windows.Input;
using Ralmetra.Controls;

namespace Ralmetra.Shelf.Kindle.ConnectKindle
{
    public interface IConnectKindleViewModel : IParallaxScreen, IParallaxResponsiveScreen
    {
        KindleViewState ViewState { get; }
        ICommand ButtonClickCommand { get; }
        ICommand ShowInstructionsCommand { get; }
        int ViewIndex { get; }
    }
}
