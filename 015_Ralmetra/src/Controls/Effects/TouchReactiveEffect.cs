using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform that the element shows the platform's touch feedback (ripple); the platform's effect of the same name does it.
/// </summary>
public class TouchReactiveEffect : RoutingEffect
{
}
