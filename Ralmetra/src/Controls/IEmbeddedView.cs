/*
 * Exposes a hosted ContentPage and calls that raise its appearing and disappearing.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface IEmbeddedView
{
    ContentPage Page { get; }

    void InvokeAppearing();
    void InvokeDisappearing();
}
