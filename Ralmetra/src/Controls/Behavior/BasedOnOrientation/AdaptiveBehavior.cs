using System;
using Microsoft.Maui.Controls;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Controls.Behavior.BasedOnOrientation;

/// <summary>
/// Gives the element OnPortraitValue or OnLandscapeValue by the app's orientation
/// (IAppOrientationService), now and on each turn of the device, while attached.
/// </summary>
public abstract class AdaptiveBehavior<T> : Behavior<VisualElement>
{
    public static readonly BindableProperty OnPortraitValueProperty =
        BindableProperty.Create(nameof(OnPortraitValue), typeof(T), typeof(AdaptiveBehavior<T>), default(T), propertyChanged: (b, _, _) => ((AdaptiveBehavior<T>)b).Apply());

    public static readonly BindableProperty OnLandscapeValueProperty =
        BindableProperty.Create(nameof(OnLandscapeValue), typeof(T), typeof(AdaptiveBehavior<T>), default(T), propertyChanged: (b, _, _) => ((AdaptiveBehavior<T>)b).Apply());

    private VisualElement _element;
    private ViewportOrientation _orientation;
    private IDisposable _subscription;

    public T OnPortraitValue
    {
        get => (T)GetValue(OnPortraitValueProperty);
        set => SetValue(OnPortraitValueProperty, value);
    }

    public T OnLandscapeValue
    {
        get => (T)GetValue(OnLandscapeValueProperty);
        set => SetValue(OnLandscapeValueProperty, value);
    }

    protected abstract void SetValue(VisualElement element, T value);

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        _element = bindable;
        var orientation = IoCContainer.Instance.Resolve<IAppOrientationService>();
        _orientation = orientation.CurrentOrientation;
        Apply();
        _subscription = orientation.OrientationStream.Subscribe(o =>
        {
            _orientation = o;
            Apply();
        });
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        _subscription?.Dispose();
        _element = null;
        base.OnDetachingFrom(bindable);
    }

    private void Apply()
    {
        if (_element != null)
        {
            SetValue(_element, _orientation == ViewportOrientation.Landscape ? OnLandscapeValue : OnPortraitValue);
        }
    }
}

public class AdaptiveHeightBehavior : AdaptiveBehavior<double>
{
    protected override void SetValue(VisualElement element, double value) => element.HeightRequest = value;
}

public class AdaptiveWidthBehavior : AdaptiveBehavior<double>
{
    protected override void SetValue(VisualElement element, double value) => element.WidthRequest = value;
}

public class AdaptiveVisibilityBehavior : AdaptiveBehavior<bool>
{
    protected override void SetValue(VisualElement element, bool value) => element.IsVisible = value;
}

public class AdaptiveMarginBehavior : AdaptiveBehavior<Microsoft.Maui.Thickness>
{
    protected override void SetValue(VisualElement element, Microsoft.Maui.Thickness value)
    {
        if (element is View view)
        {
            view.Margin = value;
        }
    }
}

/// <summary>
/// A layout's padding: PhoneValue on a phone, else the value of the orientation.
/// </summary>
public class AdaptivePaddingBehavior : AdaptiveBehavior<Microsoft.Maui.Thickness>
{
    public Microsoft.Maui.Thickness PhoneValue { get; set; }

    protected override void SetValue(VisualElement element, Microsoft.Maui.Thickness value)
    {
        if (element is Layout layout)
        {
            layout.Padding = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone ? PhoneValue : value;
        }
    }
}
