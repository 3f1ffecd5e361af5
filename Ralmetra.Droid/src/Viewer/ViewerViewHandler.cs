/*
 * Page handler whose native container is a ViewerContentView with child clipping disabled.
 */
using Android.Views;
using Ralmetra.Droid.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Ralmetra.Droid.Viewer;

public class ViewerViewHandler : PageHandler
{
    protected override ContentViewGroup CreatePlatformView()
    {
        var viewerContentView = new ViewerContentView(Context);

        // Lets children draw outside the container's bounds.
        viewerContentView.SetClipChildren(false);

        return viewerContentView;
    }
}
