using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using CheckBox = Ralmetra.Controls.CheckBox;

namespace Ralmetra.Dialogs;

/// <summary>
/// The message dialog's templates, all on the card of DialogTemplate: a buttonless dialog is the
/// card whose buttons hide (they show only with a text), a long message scrolls, and the checkbox
/// dialog has the option's checkbox in a row above the buttons.
/// </summary>
public partial class DialogView
{
    private object LoadSimpleMessageTemplate() => new DialogTemplate().LoadDataTemplate();

    private object LoadButtonlessTemplate() => LoadSimpleMessageTemplate();

    private object LoadLongMessageTemplate() => new ScrollView { Content = (View)LoadSimpleMessageTemplate() };

    private object LoadCheckboxTemplate()
    {
        var card = (DialogFrame)LoadSimpleMessageTemplate();
        var grid = (Grid)((Border)card.Content).Content;
        var actions = grid.Children.OfType<DialogActionStack>().Single();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow((BindableObject)actions, 3);

        var option = new CheckBox { Margin = new Thickness(24.0, 12.0, 24.0, 0.0) };
        option.SetDynamicResource(StyleProperty, "CheckboxStyle");
        option.SetBinding(CheckBox.TextProperty, new Binding("Model.OptionText"));
        option.SetBinding(CheckBox.CheckedProperty, new Binding("Model.OptionResult"));
        Grid.SetRow(option, 2);
        grid.Children.Add(option);
        return card;
    }
}
