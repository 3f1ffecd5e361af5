/*
 * Slides popup content in from an edge while the base move animation shows the page. Preparing
 * must run first: it records the content's current translation as the resting position and keeps
 * the page background colour when no background animation is set. Appearing then moves the content
 * off the chosen edge by the base offset and animates it back to the recorded position.
 */
using System.Collections.Generic;
using System;
using Mopups.Animations;
using System.Threading.Tasks;
using Mopups.Enums;

namespace Ralmetra.Controls.Animations;

public class RalmetraPopupMoveAnimation : MoveAnimation
{
    /// <summary>
    /// Resting translation recorded in Preparing and used as the TranslateTo target in Appearing.
    /// </summary>
    private double _defaultTranslationX;
    private double _defaultTranslationY;

    public override void Preparing(View content, Mopups.Pages.PopupPage page)
    {
        // Due to the fact that there is a problem with the background color when using the keyboard
        // I saved the default background color of the popup page and set it after the preparation completed
        var pageBackgroundColor = page.BackgroundColor;

        UpdateDefaultTranslations(content);

        base.Preparing(content, page);

        if (!HasBackgroundAnimation)
        {
            // Puts back the background colour captured before base.Preparing ran.
            page.BackgroundColor = pageBackgroundColor;
        }
    }

    public override Task Appearing(View content, Mopups.Pages.PopupPage page)
    {
        var tasks = new List<Task>();
        var baseTask = base.Appearing(content, page);

        tasks.Add(baseTask);

        // Example: PositionIn Bottom with a top offset of 800 starts the content at TranslationY
        // 800 and slides it back to the recorded Y, usually 0.
        var topOffset = GetTopOffset(content, page);
        var leftOffset = GetLeftOffset(content, page);

        switch (PositionIn)
        {
            case MoveAnimationOptions.Top:
                content.TranslationY = -topOffset;
                break;
            case MoveAnimationOptions.Bottom:
                content.TranslationY = topOffset;
                break;
            case MoveAnimationOptions.Left:
                content.TranslationX = -leftOffset;
                break;
            case MoveAnimationOptions.Right:
                content.TranslationX = leftOffset;
                break;
            // Center leaves the translation as it is, so the slide below has nothing to move
            // unless the translation changed after Preparing.
            case MoveAnimationOptions.Center:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(PositionIn));
        }

        tasks.Add(content.TranslateTo(_defaultTranslationX, _defaultTranslationY, DurationIn, EasingIn));
        ShowPage(page);

        if (DeviceInfo.Platform == DevicePlatform.Android)
            page.Padding = new(0, 0, 0, page.SystemPadding.Bottom);

        // Completes only when both the base appearing task and the slide have finished.
        return Task.WhenAll(tasks);
    }

    private void UpdateDefaultTranslations(View content)
    {
        _defaultTranslationX = content.TranslationX;
        _defaultTranslationY = content.TranslationY;
    }
}
