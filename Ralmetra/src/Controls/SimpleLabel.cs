using Ralmetra.Mobile.UI.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

public class SimpleLabel : Label
{
    /// <summary>
    /// Two-way by default, so a binding on IsSelected also writes selection changes back to its
    /// source.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SimpleLabel), false, BindingMode.TwoWay);

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    /// <summary>
    /// Defaults to null, meaning no selected colour is set until one is assigned.
    /// </summary>
    public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SimpleLabel), null, BindingMode.TwoWay);

    public Color SelectedTextColor
    {
        get { return (Color)GetValue(SelectedTextColorProperty); }
        set { SetValue(SelectedTextColorProperty, value); }
    }


    public override SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
    {
        // Measuring after the native view is gone would reach a disposed platform view, so this
        // returns an empty size instead and layout simply gives the label no space.
        if (!this.IsNativeViewAlive())
        {
            // The view may have been disposed already.
            // In such case we can't reliably measure the view, as the native view is no longer available
            return new SizeRequest(Size.Zero);
        }

        return base.Measure(widthConstraint, heightConstraint, flags);
    }
}
