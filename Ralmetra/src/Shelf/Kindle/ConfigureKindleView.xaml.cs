using Microsoft.Maui.Controls.Xaml;

namespace Ralmetra.Shelf.Kindle;

/// <summary>
/// The Kindle setup wizard's sheet: the shown step's number on top and the steps' pages, the one
/// of the view model's ViewIndex shown.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ConfigureKindleView
{
    public ConfigureKindleView(IConfigureKindleViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override bool OnBackButtonPressed()
    {
        (BindingContext as IConfigureKindleViewModel)?.CloseViewCommand.Execute(null);
        return true;
    }
}
