/*
 * Code-behind for a XAML-compiled view whose constructor only loads its markup.
 */
using Ralmetra.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle.CheckConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckConnectionView : ContentView
{
    public CheckConnectionView()
    {
        // Builds the controls declared in the XAML; without it the view stays empty.
        InitializeComponent();
    }
}
