using Microsoft.Maui;
using CompatLayout = Microsoft.Maui.Controls.Compatibility.Layout;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Full-screen padding for a compatibility layout (ContentView and the tab pages built on it).
/// </summary>
public class FullScreenLayoutCompatPaddingBehavior : FullScreenPaddingBehavior<CompatLayout>
{
    protected override Thickness GetPadding(CompatLayout element) => element.Padding;

    protected override void SetPadding(CompatLayout element, Thickness padding) => element.Padding = padding;
}
