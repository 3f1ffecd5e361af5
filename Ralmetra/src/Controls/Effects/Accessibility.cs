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

    /// <summary>What a screen reader on Android says when Description is blank.</summary>
    public static readonly BindableProperty AndroidDescriptionProperty =
        BindableProperty.CreateAttached("AndroidDescription", typeof(string), typeof(Accessibility), null);

    public static string GetDescription(BindableObject view) => (string)view.GetValue(DescriptionProperty);
    public static string GetAndroidDescription(BindableObject view) => (string)view.GetValue(AndroidDescriptionProperty);
    public static void SetAndroidDescription(BindableObject view, string value) => view.SetValue(AndroidDescriptionProperty, value);

    public static void SetDescription(BindableObject view, string value) => view.SetValue(DescriptionProperty, value);

    private static void OnDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        SemanticProperties.SetDescription(bindable, (string)newValue);
    }
}
