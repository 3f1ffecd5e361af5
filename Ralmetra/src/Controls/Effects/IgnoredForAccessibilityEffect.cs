using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform that screen readers pass over the element; the platform's effect of the same name does it.
/// </summary>
public class IgnoredForAccessibilityEffect : RoutingEffect
{
}
