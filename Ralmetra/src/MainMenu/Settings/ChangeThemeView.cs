using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.MainMenu.Settings;

/// <summary>
/// The theme sub-settings (no XAML): one row per theme of IChangeThemeViewModel.Modes, its title
/// tappable to choose it and a check mark on the selected one. The settings page sets the binding
/// context.
/// </summary>
public class ChangeThemeView : ContentView
{
    public ChangeThemeView()
    {
        var modes = new VerticalStackLayout { Padding = new Thickness(20, 10), Spacing = 16 };
        BindableLayout.SetItemTemplate(modes, new DataTemplate(() => ModeRow(this)));
        modes.SetBinding(BindableLayout.ItemsSourceProperty, nameof(IChangeThemeViewModel.Modes));
        Content = modes;
    }

    private static View ModeRow(ChangeThemeView view)
    {
        var title = new Label { FontSize = 16, VerticalOptions = LayoutOptions.Center };
        title.SetBinding(Label.TextProperty, nameof(SelectableItem<UITheme>.Title));
        var choose = new TapGestureRecognizer();
        choose.SetBinding(TapGestureRecognizer.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(IChangeThemeViewModel.ModeSelectedCommand)}", source: view));
        choose.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        title.GestureRecognizers.Add(choose);

        var selected = new Label { Text = "\u2713", FontSize = 16, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
        selected.SetBinding(IsVisibleProperty, nameof(SelectableItem<UITheme>.IsSelected));

        var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        row.Add(title, 0);
        row.Add(selected, 1);
        return row;
    }
}
