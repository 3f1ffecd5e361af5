using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Attached heights of a view: it asks for ActiveHeight while IsActive and InActiveHeight otherwise
/// (a menu bar that grows while its search field is open).
/// </summary>
public static class TranslateHeightBehavior
{
    public static readonly BindableProperty IsActiveProperty =
        BindableProperty.CreateAttached("IsActive", typeof(bool), typeof(TranslateHeightBehavior), false, propertyChanged: (view, _, _) => Update(view));

    public static readonly BindableProperty ActiveHeightProperty =
        BindableProperty.CreateAttached("ActiveHeight", typeof(double), typeof(TranslateHeightBehavior), -1d, propertyChanged: (view, _, _) => Update(view));

    public static readonly BindableProperty InActiveHeightProperty =
        BindableProperty.CreateAttached("InActiveHeight", typeof(double), typeof(TranslateHeightBehavior), -1d, propertyChanged: (view, _, _) => Update(view));

    private static void Update(BindableObject view)
    {
        if (view is VisualElement element)
        {
            element.HeightRequest = (double)view.GetValue((bool)view.GetValue(IsActiveProperty) ? ActiveHeightProperty : InActiveHeightProperty);
        }
    }
}
