using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// What a screen reader says for an element (effects:Accessibility.Description): kept as the
/// element's semantic description, which the platform hands to its accessibility service.
/// </summary>
public static class Accessibility
{
    public static readonly BindableProperty DescriptionProperty =
        BindableProperty.CreateAttached("Description", typeof(string), typeof(Accessibility), null, propertyChanged: OnDescriptionChanged);

    public static string GetDescription(BindableObject view) => (string)view.GetValue(DescriptionProperty);

    public static void SetDescription(BindableObject view, string value) => view.SetValue(DescriptionProperty, value);

    private static void OnDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        SemanticProperties.SetDescription(bindable, (string)newValue);
    }
}
