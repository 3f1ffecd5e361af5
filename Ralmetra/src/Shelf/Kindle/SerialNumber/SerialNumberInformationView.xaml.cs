using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.SerialNumber;

/// <summary>
/// A panel of the serial number step (SerialNumberView); it binds the step's view model.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SerialNumberInformationView : ContentView
{
    public SerialNumberInformationView()
    {
        InitializeComponent();
    }
}
