/*
 * Animates a popup page's background colour and its content's opacity when the popup opens and
 * closes, except on Android, where the base fade behaviour runs unchanged. Elsewhere, Appearing
 * moves the page background toward TargetBackgroundColor while fading the content in, and
 * Disappearing moves the background toward transparent while fading the content out.
 * BackgroundColorTo does the colour blend by running one child animation per RGBA channel on the
 * element's BackgroundColor.
 */
using Ralmetra.Constants;
using Microsoft.Maui;
using Mopups.Animations;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralmetra.Controls.Animations;

public class RalmetraPopupFadeAnimation : FadeAnimation
{
    /// <summary>
    /// Must be set before Appearing runs on platforms other than Android, or Appearing throws.
    /// </summary>
    public Color TargetBackgroundColor { get; set; }

    public override Task Appearing(View content, Mopups.Pages.PopupPage page)
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return base.Appearing(content, page);
        }

        if (TargetBackgroundColor is null)
        {
            throw new ArgumentNullException(nameof(TargetBackgroundColor));
        }

        // The background task is not awaited, so the returned task completes when the content fade
        // completes, whatever the state of the colour blend.
        BackgroundColorTo(page, TargetBackgroundColor, DurationIn, EasingIn);
        return content.FadeTo(1, DurationIn, EasingIn);
    }

    public override Task Disappearing(View content, Mopups.Pages.PopupPage page)
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return base.Disappearing(content, page);
        }

        // Blends the background toward transparent in parallel with the fade-out, using the
        // appearing duration and easing, and does not wait for the blend.
        BackgroundColorTo(page, Ralmetra.Constants.Colors.Transparent, DurationIn, EasingIn);

        // ReSharper disable once MethodSupportsCancellation
        return content.FadeTo(0, DurationOut, EasingOut);
    }

    /// <summary>
    /// Smooth transition between Color values
    /// </summary>
    /// <param name="element">Target element</param>
    /// <param name="color">Target color</param>
    /// <param name="length">Transition length</param>
    /// <param name="easing">Choose easing type</param>
    public static Task<bool> BackgroundColorTo(VisualElement element, Color color, uint length, Easing easing, CancellationToken token = default)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (color is null)
        {
            throw new ArgumentNullException(nameof(color));
        }

        // Each channel animation reads its start value from BackgroundColor when it is built, so a
        // null colour would fail there; it is replaced with transparent first.
        if (element.BackgroundColor is null)
        {
            element.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
        }

        var animationCompletionSource = new TaskCompletionSource<bool>();

        try
        {
            var animation = new Animation();

            // All four child animations cover the full 0 to 1 span, so they advance together, and
            // each writes one channel while keeping the others' current values. Example: from
            // transparent (0,0,0,0) to opaque red (1,0,0,1) at the halfway point with linear
            // easing, the colour is (0.5,0,0,0.5).
            animation.Add(0, 1, GetRedTransformAnimation(element, color.Red));
            animation.Add(0, 1, GetGreenTransformAnimation(element, color.Green));
            animation.Add(0, 1, GetBlueTransformAnimation(element, color.Blue));
            animation.Add(0, 1, GetAlphaTransformAnimation(element, color.Alpha));

            // Ticks about every 16 ms for length milliseconds, then completes the task with true.
            animation.Commit(element, nameof(BackgroundColorTo), 16, length, easing, (_, _) => animationCompletionSource.SetResult(true));
        }
        catch
        {
            // If building or starting the animation throws, the task completes with false.
            animationCompletionSource.SetResult(false);
        }

        // Cancelling the token only ends the wait; the animation keeps running.
        return animationCompletionSource.Task.WaitAsync(token);

        static Animation GetRedTransformAnimation(VisualElement e, float targetRed)
        {
            return new Animation(v =>
            {
                e.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba((double)v, e.BackgroundColor.Green, e.BackgroundColor.Blue, e.BackgroundColor.Alpha);
            }, e.BackgroundColor.Red, targetRed);
        }

        static Animation GetGreenTransformAnimation(VisualElement e, float targetGreen)
        {
            return new Animation(v =>
            {
                e.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba(e.BackgroundColor.Red, (double)v, e.BackgroundColor.Blue, e.BackgroundColor.Alpha);
            }, e.BackgroundColor.Green, targetGreen);
        }

        static Animation GetBlueTransformAnimation(VisualElement e, float targetBlue)
        {
            return new Animation(v =>
            {
                e.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba(e.BackgroundColor.Red, e.BackgroundColor.Green, (double)v, e.BackgroundColor.Alpha);
            }, e.BackgroundColor.Blue, targetBlue);
        }

        static Animation GetAlphaTransformAnimation(VisualElement e, float targetAlpha)
        {
            return new Animation(v => e.BackgroundColor = e.BackgroundColor.WithAlpha((float)v), e.BackgroundColor.Alpha, targetAlpha);
        }
    }
}
