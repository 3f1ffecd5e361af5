using Microsoft.Maui.Controls;

namespace Ralmetra.Dialogs;

/// <summary>
/// The message dialog's template for its model's style (MessageViewModel.Model.Style): buttonless,
/// with a checkbox, a long message, or else the simple one.
/// </summary>
public class DialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate SimpleTemplate { get; set; }

    public DataTemplate ButtonlessTemplate { get; set; }

    public DataTemplate CheckboxTemplate { get; set; }

    public DataTemplate LongMessageTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        (item as MessageViewModel)?.Model?.Style switch
        {
            DialogStyle.Buttonless => ButtonlessTemplate,
            DialogStyle.Checkbox => CheckboxTemplate,
            DialogStyle.LongMessage => LongMessageTemplate,
            _ => SimpleTemplate
        };
}
