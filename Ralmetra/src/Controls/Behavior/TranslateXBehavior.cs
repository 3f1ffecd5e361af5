using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Slides the element it is attached to sideways: to ActiveXPosition while IsActive, else to
/// InActiveXPosition (at once where the element has no platform view to animate). With
/// SkipInitialAnimation the first placement, when attached, is not animated.
/// </summary>
public class TranslateXBehavior : Behavior<VisualElement>
{
    private const uint AnimationDuration = 250;

    public static readonly BindableProperty IsActiveProperty =
        BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(TranslateXBehavior), false, propertyChanged: (b, _, _) => ((TranslateXBehavior)b).Move(true));

    public static readonly BindableProperty ActiveXPositionProperty =
        BindableProperty.Create(nameof(ActiveXPosition), typeof(double), typeof(TranslateXBehavior), 0d, propertyChanged: (b, _, _) => ((TranslateXBehavior)b).Move(false));

    public static readonly BindableProperty InActiveXPositionProperty =
        BindableProperty.Create(nameof(InActiveXPosition), typeof(double), typeof(TranslateXBehavior), 0d, propertyChanged: (b, _, _) => ((TranslateXBehavior)b).Move(false));

    public static readonly BindableProperty SkipInitialAnimationProperty =
        BindableProperty.Create(nameof(SkipInitialAnimation), typeof(bool), typeof(TranslateXBehavior), false);

    private VisualElement _element;

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public double ActiveXPosition
    {
        get => (double)GetValue(ActiveXPositionProperty);
        set => SetValue(ActiveXPositionProperty, value);
    }

    public double InActiveXPosition
    {
        get => (double)GetValue(InActiveXPositionProperty);
        set => SetValue(InActiveXPositionProperty, value);
    }

    public bool SkipInitialAnimation
    {
        get => (bool)GetValue(SkipInitialAnimationProperty);
        set => SetValue(SkipInitialAnimationProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        _element = bindable;
        Move(!SkipInitialAnimation);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        _element = null;
        base.OnDetachingFrom(bindable);
    }

    private void Move(bool animated)
    {
        if (_element == null)
        {
            return;
        }

        var x = IsActive ? ActiveXPosition : InActiveXPosition;
        if (!animated || _element.Handler == null)
        {
            _element.TranslationX = x;
            return;
        }

        _ = _element.TranslateTo(x, _element.TranslationY, AnimationDuration);
    }
}
