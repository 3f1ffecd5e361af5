using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Moves a view sideways while IsActive: to ActiveXPosition, else to InActiveXPosition. Positions
/// are in the parent's coordinates when IsAbsolute; otherwise the active one is where the view
/// goes in its parent and the inactive one a shift from where the layout put it.
/// </summary>
public class SearchButtonTransitionBehavior : Behavior<View>
{
    public static readonly BindableProperty IsActiveProperty =
        BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SearchButtonTransitionBehavior), false, propertyChanged: (b, _, _) => ((SearchButtonTransitionBehavior)b).Update());

    public static readonly BindableProperty IsAbsoluteProperty =
        BindableProperty.Create(nameof(IsAbsolute), typeof(bool), typeof(SearchButtonTransitionBehavior), false, propertyChanged: (b, _, _) => ((SearchButtonTransitionBehavior)b).Update());

    public static readonly BindableProperty ActiveXPositionProperty =
        BindableProperty.Create(nameof(ActiveXPosition), typeof(double), typeof(SearchButtonTransitionBehavior), 0d, propertyChanged: (b, _, _) => ((SearchButtonTransitionBehavior)b).Update());

    public static readonly BindableProperty InActiveXPositionProperty =
        BindableProperty.Create(nameof(InActiveXPosition), typeof(double), typeof(SearchButtonTransitionBehavior), 0d, propertyChanged: (b, _, _) => ((SearchButtonTransitionBehavior)b).Update());

    private View _view;

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public bool IsAbsolute
    {
        get => (bool)GetValue(IsAbsoluteProperty);
        set => SetValue(IsAbsoluteProperty, value);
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

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        _view = bindable;
        _view.SizeChanged += OnSizeChanged;
        Update();
    }

    protected override void OnDetachingFrom(View bindable)
    {
        _view.SizeChanged -= OnSizeChanged;
        _view = null;
        base.OnDetachingFrom(bindable);
    }

    private void OnSizeChanged(object sender, System.EventArgs e) => Update();

    private void Update()
    {
        if (_view == null)
        {
            return;
        }

        _view.TranslationX = IsActive
            ? ActiveXPosition - _view.X
            : IsAbsolute ? InActiveXPosition - _view.X : InActiveXPosition;
    }
}
