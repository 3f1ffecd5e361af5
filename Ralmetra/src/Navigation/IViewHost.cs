/*
 * Exposes the currently hosted MAUI view as an Option.
 */
using Microsoft.Maui.Controls;
using Optional;

namespace Ralmetra.Navigation;

public interface IViewHost
{
    Option<View> CurrentView { get; }
}
