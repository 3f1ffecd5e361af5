/*
 * When the native view is a RecyclerView, subscribes to the element's scroll-to-beginning stream
 * and jumps the list to position 0 on each signal, on the UI thread. The _isAttached flag makes a
 * repeated attach do nothing. Detach clears the flag and assigns an empty disposable, which ends
 * the subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class ScrollToBeginningPlatformEffect : PlatformEffect
    {
        /// <summary>
        /// Assigning a new Disposable disposes the previous one, so at most one subscription is
        /// live.
        /// </summary>
        private readonly SerialDisposable _scrollToBeginningStream
            = new SerialDisposable();

        private bool _isAttached;

        protected override void OnAttached()
        {
            if (_isAttached)
            {
                return;
            }

            var view = Control ?? Container;

            // Any other view type, or a missing or non-observable stream, still marks the effect
            // attached, but with no subscription.
            if (view is RecyclerView recyclerView)
            {
                if (Element.GetValue(ScrollToBeginning.ScrollToBeginStreamProperty) is IObservable<Unit>
                    scrollToBeginningStream)
                {
                    _scrollToBeginningStream.Disposable = scrollToBeginningStream
                        .RunInUI()
                        .Subscribe(_ => { OnScrollRequested(recyclerView); });
                }
            }

            _isAttached = true;
        }

        protected override void OnDetached()
        {
            _isAttached = false;
            _scrollToBeginningStream.Disposable = System.Reactive.Disposables.Disposable.Empty;
        }

        private void OnScrollRequested(RecyclerView recyclerView)
        {
            // Jumps straight to the first item without animation.
            recyclerView.ScrollToPosition(0);
        }
    }
}
