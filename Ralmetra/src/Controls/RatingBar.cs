using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// A star rating: how many stars, the step a tap moves by, and the rating (two-way, so the user's
/// rating reaches the bound value).
/// </summary>
public class RatingBar : View
{
    public static readonly BindableProperty NumStartsProperty =
        BindableProperty.Create(nameof(NumStarts), typeof(int), typeof(RatingBar), 5);

    public static readonly BindableProperty StepSizeProperty =
        BindableProperty.Create(nameof(StepSize), typeof(float), typeof(RatingBar), 1f);

    public static readonly BindableProperty RatingProperty =
        BindableProperty.Create(nameof(Rating), typeof(float), typeof(RatingBar), 0f, BindingMode.TwoWay);

    public int NumStarts
    {
        get => (int)GetValue(NumStartsProperty);
        set => SetValue(NumStartsProperty, value);
    }

    public float StepSize
    {
        get => (float)GetValue(StepSizeProperty);
        set => SetValue(StepSizeProperty, value);
    }

    public float Rating
    {
        get => (float)GetValue(RatingProperty);
        set => SetValue(RatingProperty, value);
    }
}
