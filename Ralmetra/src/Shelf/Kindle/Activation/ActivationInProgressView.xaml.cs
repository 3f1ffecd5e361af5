/*
 * A MAUI content view whose visual tree comes entirely from its compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.Activation;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ActivationInProgressView : ContentView
{
    public ActivationInProgressView()
    {
        // Builds the XAML-declared controls; without this call the view shows nothing.
        InitializeComponent();
    }
}
