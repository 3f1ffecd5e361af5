using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.ChooseCountry;

/// <summary>
/// The country choice screen: the chosen country, the button that opens the country dialog
/// and the one that goes on. Bound to an IChooseCountryViewModel.
/// </summary>
public class ChooseCountryView : ContentPage
{
    public ChooseCountryView(IChooseCountryViewModel viewModel)
    {
        BindingContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        NavigationPage.SetHasNavigationBar(this, false);

        var chosen = new Label { HorizontalOptions = LayoutOptions.Center };
        chosen.SetBinding(Label.TextProperty, nameof(IChooseCountryViewModel.ChosenCountry));
        var choose = new Button { Text = StringResources.SettingsCountryHeader };
        choose.SetBinding(Button.CommandProperty, nameof(IChooseCountryViewModel.ShowDialogCommand));
        var next = new Button { Text = StringResources.Ok };
        next.SetBinding(Button.CommandProperty, nameof(IChooseCountryViewModel.GoNextCommand));

        Content = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center,
            Children = { chosen, choose, next }
        };
    }
}
