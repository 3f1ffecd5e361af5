/*
 * Code-behind for a content view whose XAML markup is compiled at build time.
 */
using Ralmetra.Controls.Behavior;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.SerialNumber;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SerialNumberView : ContentView
{
    public SerialNumberView()
    {
        // Builds the controls declared in the markup.
        InitializeComponent();
    }
}
