using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu.Settings;

/// <summary>
/// The country sub-settings (no XAML): Poland and Germany, each tappable to switch to it, with a
/// check mark on the selected one and a busy indicator on the one being switched to while its
/// server address resolves. The settings page sets the binding context.
/// </summary>
public class ChangeCountryView : ContentView
{
    public ChangeCountryView()
    {
        var header = new Label { Text = StringResources.SettingsCountryHeader, FontSize = 14 };
        Content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 10),
            Spacing = 16,
            Children =
            {
                header,
                CountryRow(StringResources.CountryNameLocalizedPoland, nameof(IChangeCountryViewModel.SwitchToPolandCommand),
                    nameof(IChangeCountryViewModel.IsPolandSelected), nameof(IChangeCountryViewModel.IsChangingToPoland)),
                CountryRow(StringResources.CountryNameLocalizedGermany, nameof(IChangeCountryViewModel.SwitchToGermanyCommand),
                    nameof(IChangeCountryViewModel.AreGermanySelected), nameof(IChangeCountryViewModel.IsChangingToGermany)),
            }
        };
    }

    private static View CountryRow(string name, string command, string isSelected, string isChanging)
    {
        var title = new Label { Text = name, FontSize = 16, VerticalOptions = LayoutOptions.Center };
        var choose = new TapGestureRecognizer();
        choose.SetBinding(TapGestureRecognizer.CommandProperty, command);
        title.GestureRecognizers.Add(choose);

        var selected = new Label { Text = "\u2713", FontSize = 16, VerticalOptions = LayoutOptions.Center };
        selected.SetBinding(IsVisibleProperty, isSelected);

        var busy = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
        busy.SetBinding(ActivityIndicator.IsRunningProperty, isChanging);
        busy.SetBinding(IsVisibleProperty, isChanging);

        var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        row.Add(title, 0);
        row.Add(new HorizontalStackLayout { Children = { busy, selected } }, 1);
        return row;
    }
}
