using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform that scrolling past either end of the content shows no over-scroll glow or bounce; the platform's effect of the same name does it.
/// </summary>
public class NoOverScrollEffect : RoutingEffect
{
}
