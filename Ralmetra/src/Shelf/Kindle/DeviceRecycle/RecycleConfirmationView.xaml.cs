using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.DeviceRecycle;

/// <summary>
/// First stage of the recycle step: what recycling does, the recycles left and the button that
/// recycles a device slot.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RecycleConfirmationView : ContentView
{
    public RecycleConfirmationView()
    {
        InitializeComponent();
    }
}
