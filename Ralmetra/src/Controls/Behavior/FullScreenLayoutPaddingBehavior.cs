using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Full-screen padding for a layout (Grid, StackLayout...).
/// </summary>
public class FullScreenLayoutPaddingBehavior : FullScreenPaddingBehavior<Layout>
{
    protected override Thickness GetPadding(Layout element) => element.Padding;

    protected override void SetPadding(Layout element, Thickness padding) => element.Padding = padding;
}
