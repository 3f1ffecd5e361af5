using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// The UI-test id of an element (effects:Automation.UiId): kept as the element's AutomationId,
/// which the platform hands to the native view.
/// </summary>
public static class Automation
{
    public static readonly BindableProperty UiIdProperty =
        BindableProperty.CreateAttached("UiId", typeof(UiId), typeof(Automation), UiId.NoId, propertyChanged: OnUiIdChanged);

    public static UiId GetUiId(BindableObject view) => (UiId)view.GetValue(UiIdProperty);

    public static void SetUiId(this BindableObject view, UiId value) => view.SetValue(UiIdProperty, value);

    private static void OnUiIdChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is Element element)
        {
            element.AutomationId = (UiId)newValue == UiId.NoId ? null : newValue.ToString();
        }
    }
}
