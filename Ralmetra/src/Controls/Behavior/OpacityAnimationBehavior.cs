using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Attached to any element: while IsActive it fades to ActiveOpacity, else to InActiveOpacity,
/// over AnimationDuration ms (at once where the element has no platform view to animate). With
/// FocusOnAnimationFinish the element takes the focus once it has become active.
/// </summary>
public static class OpacityAnimationBehavior
{
    public static readonly BindableProperty IsActiveProperty =
        BindableProperty.CreateAttached("IsActive", typeof(bool), typeof(OpacityAnimationBehavior), false, propertyChanged: (b, _, _) => Animate((VisualElement)b));

    public static readonly BindableProperty ActiveOpacityProperty =
        BindableProperty.CreateAttached("ActiveOpacity", typeof(double), typeof(OpacityAnimationBehavior), 1d);

    public static readonly BindableProperty InActiveOpacityProperty =
        BindableProperty.CreateAttached("InActiveOpacity", typeof(double), typeof(OpacityAnimationBehavior), 0d);

    public static readonly BindableProperty AnimationDurationProperty =
        BindableProperty.CreateAttached("AnimationDuration", typeof(int), typeof(OpacityAnimationBehavior), 250);

    public static readonly BindableProperty FocusOnAnimationFinishProperty =
        BindableProperty.CreateAttached("FocusOnAnimationFinish", typeof(bool), typeof(OpacityAnimationBehavior), false);

    private static async void Animate(VisualElement element)
    {
        var active = (bool)element.GetValue(IsActiveProperty);
        var opacity = (double)element.GetValue(active ? ActiveOpacityProperty : InActiveOpacityProperty);
        if (element.Handler == null)
        {
            element.Opacity = opacity;
        }
        else
        {
            await element.FadeTo(opacity, (uint)(int)element.GetValue(AnimationDurationProperty));
        }

        if (active && (bool)element.GetValue(FocusOnAnimationFinishProperty))
        {
            element.Focus();
        }
    }
}
