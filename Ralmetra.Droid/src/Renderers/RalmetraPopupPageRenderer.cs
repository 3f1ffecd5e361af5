/*
 * Popup page renderer that, on Android 11 (API level 30) and later, watches global layout passes
 * while attached. When the activity window's visible frame changes, such as when the on-screen
 * keyboard appears, it lays out the popup again. A page can turn this off through
 * EnableKeyboardLayoutObservation. Each change leads to one layout request and a second one 100 ms
 * later, and the disposed flag stops both once disposal starts.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Ralmetra.Controls;
using Optional;
using Optional.Unsafe;
using Rg.Plugins.Popup.Droid.Renderers;
using Microsoft.Maui.Controls;
using AWindow = Android.Views.Window;
using Rect = Android.Graphics.Rect;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
    public class RalmetraPopupPageRenderer : PopupPageRenderer
    {
        /// <summary>
        /// Holds the current global-layout subscription; assigning a new one disposes the previous
        /// one.
        /// </summary>
        private readonly SerialDisposable _globalLayoutSubscription = new SerialDisposable();
        
        /// <summary>
        /// The last visible frame seen, which stays None until the first handled layout pass.
        /// </summary>
        private Option<Rect> _lastVisibleRect = Option.None<Rect>();

        private bool _isDisposed;
        
        public RalmetraPopupPageRenderer(Context context) : base(context) { }
        
        protected override void OnAttachedToWindow()
        {
            // On older versions no subscription is made, and this renderer adds no behavior.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                this.ViewTreeObserver
                    .SomeNotNull()
                    .MatchSome(observer => _globalLayoutSubscription.Disposable = Observable.FromEventPattern(
                            (EventHandler subscription) => observer.GlobalLayout += subscription,
                            (EventHandler unsubscription) => observer.GlobalLayout -= unsubscription)
                        .Where(_ => IsKeyboardLayoutObservationEnabled())
                        .Subscribe(_ => HandleGlobalLayout()));
            }
            
            base.OnAttachedToWindow();
        }
        
        protected override void OnDetachedFromWindow()
        {
            // Replacing the inner subscription disposes it while keeping the SerialDisposable
            // usable, so a second attach after detach gets a new subscription.
            _globalLayoutSubscription.Disposable = Disposable.Empty;
            base.OnDetachedFromWindow();
        }
        
        private void HandleGlobalLayout()
        {
            if (_isDisposed) { return; }
            
            // Only an Activity context has a window to read; with any other context nothing
            // happens.
            Option<Activity> activityOption = this.Context.SomeNotNull().Filter(context => context is Activity).Map(context => context as Activity);
            Option<AWindow> windowOption = activityOption.FlatMap(activity => activity.Window.SomeNotNull());

            windowOption
                .Map(window => window.DecorView)
                .MatchSome(UpdateVisibleRect);
        }
        
        private void UpdateVisibleRect(View decorView)
        {
            Rect currentVisibleRect = new Rect();
            decorView.GetWindowVisibleDisplayFrame(currentVisibleRect);

            // For example, with a stored frame bottom of 2000 and a new bottom of 1200, the filter
            // yields None, so the new frame is stored and layout is requested. The layout pass
            // that follows reports the same frame, the filter keeps it, and the cycle stops.
            _lastVisibleRect.Filter(lastVisibleRect => lastVisibleRect.Equals(currentVisibleRect)).MatchNone(async () =>
            {
                _lastVisibleRect = Option.Some(currentVisibleRect);

                if (TryRequestLayout())
                {
                    // The async lambda runs as a plain Action, so this delay does not hold up the
                    // layout handler. The second request is skipped if disposal happened in the
                    // meantime.
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                    TryRequestLayout();
                }
            });
        }
        
        private bool TryRequestLayout()
        {
            // Layout events and the delayed request can arrive after Dispose, so nothing is
            // requested once disposal has begun.
            if (_isDisposed) { return false; }
            
            RequestLayout();
            return true;
        }
        
        private bool IsKeyboardLayoutObservationEnabled()
        {
            Option<Page> element = this.Element.SomeNotNull();
            // This cast throws if the element is a page other than a RalmetraPopupPage; a null
            // element counts as enabled.
            Option<RalmetraPopupPage> popupPage = element.Map(x => (RalmetraPopupPage)x);
            
            return popupPage.Map(x => x.EnableKeyboardLayoutObservation).ValueOr(true);
        }
        
        protected override void Dispose(bool disposing)
        {
            // Set before the subscription is disposed so that a handler that is already running
            // sees it.
            _isDisposed = true;
            _globalLayoutSubscription.Dispose();
            base.Dispose(disposing);
        }
    }
}
