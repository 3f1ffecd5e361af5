/*
 * Code-behind for a MAUI content view whose XAML markup is compiled at build time.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.AddKindleDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddKindleDeviceView : ContentView
    {
        public AddKindleDeviceView()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
