// Stands in for Mopups' popup navigation (Mopups.Interfaces, Mopups.Services, Mopups.Events): the
// stack of shown popups, the push/pop calls and their events. Nothing is drawn: a popup's
// animation runs only where the page has a platform handler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Mopups.Events;
using Mopups.Pages;

namespace Mopups.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        event EventHandler<PopupNavigationEventArgs> Pushing;

        event EventHandler<PopupNavigationEventArgs> Pushed;

        event EventHandler<PopupNavigationEventArgs> Popping;

        event EventHandler<PopupNavigationEventArgs> Popped;

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true, bool cleaning = false);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true, bool cleaning = false);
    }
}

namespace Mopups.Services
{
    using Mopups.Interfaces;

    public class PopupNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        public event EventHandler<PopupNavigationEventArgs> Pushing;

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popping;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>
        /// The popup is parented to the current application's main page, as the platform layer
        /// shows it above that page.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            if (_stack.Contains(page))
            {
                throw new InvalidOperationException("The page has already been pushed");
            }

            Pushing?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            _stack.Add(page);
            var mainPage = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (mainPage != null)
            {
                page.Parent = mainPage;
            }

            page.SendAppearingAnimationBegin();
            if (animate && page.Animation != null && page.Content != null && page.Handler != null)
            {
                page.Animation.Preparing(page.Content, page);
                await page.Animation.Appearing(page.Content, page);
            }

            page.SendAppearingAnimationEnd();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        public Task PopAsync(bool animate = true, bool cleaning = false) =>
            _stack.Count == 0
                ? throw new InvalidOperationException("No Page in PopupStack")
                : RemovePageAsync(_stack[^1], animate, cleaning);

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in _stack.AsEnumerable().Reverse().ToList())
            {
                await RemovePageAsync(page, animate);
            }
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true, bool cleaning = false)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            if (!_stack.Contains(page))
            {
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }

            Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            page.SendDisappearingAnimationBegin();
            if (animate && page.Animation != null && page.Content != null && page.Handler != null)
            {
                await page.Animation.Disappearing(page.Content, page);
            }

            _stack.Remove(page);
            page.SendDisappearingAnimationEnd();
            page.Animation?.Disposing(page.Content, page);
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }

    public static class MopupService
    {
        private static readonly Lazy<IPopupNavigation> _instance = new Lazy<IPopupNavigation>(() => new PopupNavigation());

        public static IPopupNavigation Instance => _instance.Value;
    }
}
