/*
 * MAUI content view whose XAML layout is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Player.Toc;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AudioUpdateView : ContentView
{
    /// <summary>
    /// Loads the XAML-declared child elements.
    /// </summary>
    public AudioUpdateView() => InitializeComponent();
}
