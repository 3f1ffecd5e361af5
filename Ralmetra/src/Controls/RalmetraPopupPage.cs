using System.Windows.Input;
using Microsoft.Maui.Controls;
using Mopups.Pages;

namespace Ralmetra.Controls;

/// <summary>
/// The app's popup page. DisappearAnimationBeginCommand (with its parameter) is run by the dialog
/// service as the page starts to disappear; while EnableKeyboardLayoutObservation is on, the
/// platform renderer moves the page with the keyboard.
/// </summary>
public class RalmetraPopupPage : PopupPage
{
    public static readonly BindableProperty DisappearAnimationBeginCommandProperty =
        BindableProperty.Create(nameof(DisappearAnimationBeginCommand), typeof(ICommand), typeof(RalmetraPopupPage), null);

    public static readonly BindableProperty DisappearAnimationBeginCommandParameterProperty =
        BindableProperty.Create(nameof(DisappearAnimationBeginCommandParameter), typeof(object), typeof(RalmetraPopupPage), null);

    public static readonly BindableProperty EnableKeyboardLayoutObservationProperty =
        BindableProperty.Create(nameof(EnableKeyboardLayoutObservation), typeof(bool), typeof(RalmetraPopupPage), true);

    public ICommand DisappearAnimationBeginCommand
    {
        get => (ICommand)GetValue(DisappearAnimationBeginCommandProperty);
        set => SetValue(DisappearAnimationBeginCommandProperty, value);
    }

    public object DisappearAnimationBeginCommandParameter
    {
        get => GetValue(DisappearAnimationBeginCommandParameterProperty);
        set => SetValue(DisappearAnimationBeginCommandParameterProperty, value);
    }

    public bool EnableKeyboardLayoutObservation
    {
        get => (bool)GetValue(EnableKeyboardLayoutObservationProperty);
        set => SetValue(EnableKeyboardLayoutObservationProperty, value);
    }

    /// <summary>
    /// The page pads itself on the left, top and right only (SystemPaddingSides), so the system's
    /// bottom padding goes to the container at the page's bottom.
    /// </summary>
    protected void UpdateContainerBottomPadding(Layout container)
    {
        var padding = container.Padding;
        container.Padding = new Microsoft.Maui.Thickness(padding.Left, padding.Top, padding.Right, SystemPadding.Bottom);
    }
}
