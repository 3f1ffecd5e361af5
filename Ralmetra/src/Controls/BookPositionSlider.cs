using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The reader's position slider: when a drag that moved the thumb ends, FinalValueSetCommand runs
/// with the value the thumb was left at.
/// </summary>
public class BookPositionSlider : CustomSlider
{
    public static readonly BindableProperty FinalValueSetCommandProperty =
        BindableProperty.Create(nameof(FinalValueSetCommand), typeof(ICommand), typeof(BookPositionSlider), null);

    public ICommand FinalValueSetCommand
    {
        get => (ICommand)GetValue(FinalValueSetCommandProperty);
        set => SetValue(FinalValueSetCommandProperty, value);
    }
}
