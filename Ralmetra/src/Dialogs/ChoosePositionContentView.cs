using Microsoft.Maui.Controls;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dialogs;

/// <summary>
/// The choose-position dialog's content, bound to an IChoosePositionContentViewModel: one row for
/// this device's position, one for the server's; tapping a row selects its position.
/// </summary>
public class ChoosePositionContentView : ContentView
{
    public ChoosePositionContentView()
    {
        Content = new VerticalStackLayout
        {
            Row(StringResources.PositionChooseDialog_LocalPosition, nameof(IChoosePositionContentViewModel.LocalPosition)),
            Row(StringResources.PositionChooseDialog_RemotePosition, nameof(IChoosePositionContentViewModel.RemotePosition))
        };
    }

    private static Button Row(string text, string position)
    {
        var row = new Button { Text = text };
        row.SetBinding(Button.CommandProperty, new Binding(nameof(IChoosePositionContentViewModel.ItemSelectedCommand)));
        row.SetBinding(Button.CommandParameterProperty, new Binding(position));
        return row;
    }
}
