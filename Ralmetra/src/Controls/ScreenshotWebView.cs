using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Controls;

/// <summary>
/// A hidden image over a web view: AnimateSnapshot shows a snapshot of the web view and slides it
/// off to the right by its width (after 200 ms, over 200 ms), so a page change reads as a swipe,
/// then hides it again. Where no snapshot can be taken (no platform view), nothing is shown. A
/// platform renderer that subscribes to AnimateSnapshotRequested takes the snapshot itself.
/// </summary>
public class ScreenshotWebView : Image
{
    public ScreenshotWebView()
    {
        IsVisible = false;
    }

    public event EventHandler<AnimateSnapshotEventsArgs> AnimateSnapshotRequested;

    public async void AnimateSnapshot(VisualElement view)
    {
        if (AnimateSnapshotRequested != null)
        {
            AnimateSnapshotRequested(this, new AnimateSnapshotEventsArgs(view));
            return;
        }

        try
        {
            var snapshot = await view.CaptureAsync();
            if (snapshot == null)
            {
                return;
            }

            using var stream = new MemoryStream();
            await (await snapshot.OpenReadAsync()).CopyToAsync(stream);
            var image = stream.ToArray();
            Source = ImageSource.FromStream(() => new MemoryStream(image));
            TranslationX = 0;
            IsVisible = true;
            await Task.Delay(200);
            await this.TranslateToAsync(Width, 0, 200);
        }
        catch (Exception e)
        {
            this.LogError("Cannot animate the snapshot", e);
        }

        IsVisible = false;
        Source = null;
        TranslationX = 0;
    }
}

/// <summary>
/// The view whose snapshot ScreenshotWebView is asked to show.
/// </summary>
public class AnimateSnapshotEventsArgs : EventArgs
{
    public AnimateSnapshotEventsArgs(VisualElement view)
    {
        View = view;
    }

    public VisualElement View { get; }
}
