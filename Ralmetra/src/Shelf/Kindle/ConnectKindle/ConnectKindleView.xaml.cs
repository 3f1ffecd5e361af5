using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.ConnectKindle;

/// <summary>
/// First step of the Kindle wizard: connect the Kindle (and confirm), or the device-not-found
/// panel; the view model's ViewIndex picks the panel.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ConnectKindleView : ContentView
{
    public ConnectKindleView()
    {
        InitializeComponent();
    }
}
