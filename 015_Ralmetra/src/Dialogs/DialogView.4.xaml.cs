using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialogView
{
    /// <summary>
    /// Layout, bindings and per-platform checkbox variants come from the paired XAML.
    /// </summary>
    public DialogView()
    {
        // Must run first, because it builds the XAML-declared controls.
        InitializeComponent();
    }
}
