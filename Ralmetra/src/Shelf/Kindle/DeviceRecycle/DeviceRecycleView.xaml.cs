/*
 * MAUI content view whose layout is defined in XAML compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.DeviceRecycle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceRecycleView : ContentView
    {
        public DeviceRecycleView()
        {
            // Builds the XAML-declared children; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
