/*
 * Code-behind for a grid layout whose XAML is compiled at build time and loaded in the
 * constructor.
 */
using global::Microsoft.Maui.Controls.Xaml;
using global::Ralmetra.Controls;
#nullable enable
namespace Ralmetra.Shelf.Publication.PresentationMode
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public sealed partial class TabletLandscapeView : global::Ralmetra.Controls.NoSpacingGrid
    {
        public TabletLandscapeView()
        {
            // Builds the children declared in the paired XAML, so named elements are null until
            // this call runs.
            InitializeComponent();
        }
    }
}
