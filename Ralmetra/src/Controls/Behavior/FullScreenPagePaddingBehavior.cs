using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Behavior;

/// <summary>
/// Full-screen padding for a page (popup pages such as the reader settings).
/// </summary>
public class FullScreenPagePaddingBehavior : FullScreenPaddingBehavior<Page>
{
    protected override Thickness GetPadding(Page element) => element.Padding;

    protected override void SetPadding(Page element, Thickness padding) => element.Padding = padding;
}
