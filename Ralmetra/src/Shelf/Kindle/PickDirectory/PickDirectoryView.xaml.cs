using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.PickDirectory;

/// <summary>
/// Second step of the Kindle wizard: pick the Kindle's storage folder; a failed pick shows its
/// message above the button.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PickDirectoryView : ContentView
{
    public PickDirectoryView()
    {
        InitializeComponent();
    }
}
