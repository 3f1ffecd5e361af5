using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Effects;

/// <summary>
/// Asks the platform to offer stored credentials for an entry; the platform's effect of the same name sets the hint from Type.
/// </summary>
public class AutofillEffect : RoutingEffect
{
    public AutofillContentType Type { get; set; }
}
