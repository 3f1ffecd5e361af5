using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform that a tap outside a text field hides the keyboard; the platform's effect of the same name does it.
/// </summary>
public class KeyboardDismissEffect : RoutingEffect
{
}
