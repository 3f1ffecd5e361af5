using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dialogs.ChooseCountry;

/// <summary>
/// The country choice as a popup: one button per country. Bound to a ChooseCountryContentViewModel;
/// the back button closes it without a choice.
/// </summary>
public class ChooseCountryDialogView : PopupPage
{
    private readonly ChooseCountryContentViewModel _viewModel;

    public ChooseCountryDialogView(ChooseCountryContentViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;

        var poland = new Button { Text = StringResources.CountryNameLocalizedPoland };
        poland.SetBinding(Button.CommandProperty, nameof(IChooseCountryContentViewModel.ChoosePolandCommand));
        var germany = new Button { Text = StringResources.CountryNameLocalizedGermany };
        germany.SetBinding(Button.CommandProperty, nameof(IChooseCountryContentViewModel.ChooseGermanyCommand));

        Content = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center,
            Children = { new Label { Text = StringResources.SettingsCountryHeader }, poland, germany }
        };
    }

    protected override bool OnBackButtonPressed()
    {
        _viewModel.Dismiss();
        return base.OnBackButtonPressed();
    }
}
