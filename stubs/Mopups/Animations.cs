// Stands in for Mopups' popup animations (Mopups.Animations, .Base, Mopups.Interfaces.Animations):
// fade and slide of the popup content, with an optional fade of the page background; where the
// element has no platform handler (nothing draws it), an animation is skipped and its end state set.
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Enums;
using Mopups.Pages;

namespace Mopups.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);

        void Disposing(View content, PopupPage page);

        Task Appearing(View content, PopupPage page);

        Task Disappearing(View content, PopupPage page);
    }
}

namespace Mopups.Animations.Base
{
    using Mopups.Interfaces.Animations;

    public abstract class BaseAnimation : IPopupAnimation
    {
        private const uint DefaultDuration = 200;

        public uint DurationIn { get; set; } = DefaultDuration;

        public uint DurationOut { get; set; } = DefaultDuration;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public abstract void Preparing(View content, PopupPage page);

        public abstract void Disposing(View content, PopupPage page);

        public abstract Task Appearing(View content, PopupPage page);

        public abstract Task Disappearing(View content, PopupPage page);

        /// <summary>
        /// The distance that moves the content fully off screen vertically.
        /// </summary>
        protected virtual int GetTopOffset(View content, Page page) => (int)(content.Height + page.Height) / 2;

        protected virtual int GetLeftOffset(View content, Page page) => (int)(content.Width + page.Width) / 2;

        /// <summary>
        /// The page is kept invisible until its animation starts, so it does not flash in place.
        /// </summary>
        protected virtual void HidePage(Page page) => page.IsVisible = false;

        protected virtual void ShowPage(Page page) => page.IsVisible = true;

        /// <summary>
        /// Runs the animation where the element has a platform handler to animate it; without
        /// one the fade or move is skipped and the element takes its end state at once.
        /// </summary>
        protected static Task Animate(VisualElement element, Func<Task> animation, Action end)
        {
            if (element.Handler != null)
            {
                return animation();
            }

            end();
            return Task.CompletedTask;
        }
    }

    public abstract class FadeBackgroundAnimation : BaseAnimation
    {
        private Color _backgroundColor;

        public bool HasBackgroundAnimation { get; set; } = true;

        public override void Preparing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation && page.BackgroundColor != null)
            {
                _backgroundColor = page.BackgroundColor;
                page.BackgroundColor = _backgroundColor.WithAlpha(0);
            }
        }

        public override void Disposing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation && _backgroundColor != null)
            {
                page.BackgroundColor = _backgroundColor;
            }
        }

        public override Task Appearing(View content, PopupPage page) =>
            HasBackgroundAnimation && _backgroundColor != null
                ? FadeBackground(page, _backgroundColor.Alpha, DurationIn, EasingIn)
                : Task.CompletedTask;

        public override Task Disappearing(View content, PopupPage page)
        {
            if (!HasBackgroundAnimation || page.BackgroundColor == null)
            {
                return Task.CompletedTask;
            }

            _backgroundColor = page.BackgroundColor;
            return FadeBackground(page, 0, DurationOut, EasingOut);
        }

        private static Task FadeBackground(PopupPage page, float targetAlpha, uint length, Easing easing)
        {
            var done = new TaskCompletionSource<bool>();
            var start = page.BackgroundColor.Alpha;
            return Animate(page, () =>
            {
                new Animation(v => page.BackgroundColor = page.BackgroundColor.WithAlpha((float)v), start, targetAlpha)
                    .Commit(page, nameof(FadeBackground), 16, length, easing, (_, finished) => done.TrySetResult(finished));
                return done.Task;
            }, () => page.BackgroundColor = page.BackgroundColor.WithAlpha(targetAlpha));
        }
    }
}

namespace Mopups.Animations
{
    using Mopups.Animations.Base;

    public class FadeAnimation : FadeBackgroundAnimation
    {
        private double _defaultOpacity;

        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            HidePage(page);
            if (content != null)
            {
                _defaultOpacity = content.Opacity;
                content.Opacity = 0;
            }
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            ShowPage(page);
            if (content != null)
            {
                content.Opacity = _defaultOpacity;
            }
        }

        public override Task Appearing(View content, PopupPage page)
        {
            ShowPage(page);
            return Task.WhenAll(base.Appearing(content, page), content == null ? Task.CompletedTask
                : Animate(content, () => content.FadeTo(_defaultOpacity, DurationIn, EasingIn), () => content.Opacity = _defaultOpacity));
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            _defaultOpacity = content?.Opacity ?? 1;
            return Task.WhenAll(base.Disappearing(content, page), content == null ? Task.CompletedTask
                : Animate(content, () => content.FadeTo(0, DurationOut, EasingOut), () => content.Opacity = 0));
        }
    }

    /// <summary>
    /// Slides the content in from PositionIn and out towards PositionOut.
    /// </summary>
    public class MoveAnimation : FadeBackgroundAnimation
    {
        private double _defaultTranslationX;
        private double _defaultTranslationY;

        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;

        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            HidePage(page);
            if (content != null)
            {
                _defaultTranslationX = content.TranslationX;
                _defaultTranslationY = content.TranslationY;
            }
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            ShowPage(page);
            if (content != null)
            {
                content.TranslationX = _defaultTranslationX;
                content.TranslationY = _defaultTranslationY;
            }
        }

        public override Task Appearing(View content, PopupPage page)
        {
            ShowPage(page);
            if (content == null)
            {
                return base.Appearing(content, page);
            }

            switch (PositionIn)
            {
                case MoveAnimationOptions.Top:
                    content.TranslationY = -GetTopOffset(content, page);
                    break;
                case MoveAnimationOptions.Bottom:
                    content.TranslationY = GetTopOffset(content, page);
                    break;
                case MoveAnimationOptions.Left:
                    content.TranslationX = -GetLeftOffset(content, page);
                    break;
                case MoveAnimationOptions.Right:
                    content.TranslationX = GetLeftOffset(content, page);
                    break;
            }

            return Task.WhenAll(base.Appearing(content, page), Animate(content, () => content.TranslateTo(_defaultTranslationX, _defaultTranslationY, DurationIn, EasingIn),
                () => (content.TranslationX, content.TranslationY) = (_defaultTranslationX, _defaultTranslationY)));
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            if (content == null)
            {
                return base.Disappearing(content, page);
            }

            _defaultTranslationX = content.TranslationX;
            _defaultTranslationY = content.TranslationY;
            var (x, y) = PositionOut switch
            {
                MoveAnimationOptions.Top => (content.TranslationX, -GetTopOffset(content, page)),
                MoveAnimationOptions.Bottom => (content.TranslationX, GetTopOffset(content, page)),
                MoveAnimationOptions.Left => (-GetLeftOffset(content, page), content.TranslationY),
                MoveAnimationOptions.Right => ((double)GetLeftOffset(content, page), content.TranslationY),
                _ => (content.TranslationX, content.TranslationY),
            };
            return Task.WhenAll(base.Disappearing(content, page), Animate(content, () => content.TranslateTo(x, y, DurationOut, EasingOut),
                () => (content.TranslationX, content.TranslationY) = (x, y)));
        }
    }
}
