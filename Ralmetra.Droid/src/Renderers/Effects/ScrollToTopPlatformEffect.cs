/*
 * When the native view is an Android ScrollView, subscribes to the element's scroll-to-top request
 * stream and scrolls to the top on each signal, observed on the UI thread. The _isAttached flag
 * makes a repeated attach do nothing. Detach clears the flag and assigns an empty disposable,
 * which ends the subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Widget;
using Ralmetra.Controls.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ScrollView = Android.Widget.ScrollView;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class ScrollToTopPlatformEffect : PlatformEffect
    {
        /// <summary>
        /// Assigning a new Disposable disposes the previous one, so at most one subscription is
        /// live.
        /// </summary>
        private readonly 
            SerialDisposable _subscription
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
            if (view is ScrollView scrollView)
            {
                if (Element.GetValue(ScrollToTopEffect.RequestStreamProperty) is IObservable<Unit>
                    scrollToTopStream)
                {
                    _subscription.Disposable = scrollToTopStream
                        .ObserveOnUI()
                        .Subscribe(_ => { OnScrollRequested(scrollView); });
                }
            }

            _isAttached = true;
        }

        private static void OnScrollRequested(ScrollView scrollView)
        {
            // Keeps the current horizontal offset and sets the vertical offset to 0, jumping there
            // immediately.
            scrollView.ScrollTo(scrollView.ScrollX, 0);
        }

        protected override void OnDetached()
        {
            _isAttached = false;
            _subscription.Disposable = System.Reactive.Disposables.Disposable.Empty;
        }
    }
}
