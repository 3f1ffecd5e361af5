/*
 * MAUI content view whose only code builds its compiled XAML layout when constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.Activation;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeviceActivationErrorView : ContentView
{
    public DeviceActivationErrorView()
    {
        // Without this call, the controls declared in the XAML are never created.
        InitializeComponent();
    }
}
