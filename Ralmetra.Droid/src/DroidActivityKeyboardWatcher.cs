/*
 * Measures the soft keyboard height for an activity using a zero-width, full-height popup that
 * resizes when the keyboard opens, and publishes KeyboardHeightChanged when that height changes.
 * OnResume posts to the activity's content view, so the layout observer is attached and the popup
 * shown only once the view has a window token. OnPause detaches the observer and dismisses the
 * popup, so the two are meant to be called in pairs. On each global layout, the keyboard height in
 * pixels is the screen height plus any top cutout, minus the bottom of the popup's visible frame.
 * That value is scaled by the screen pixel ratio.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.UI;
using static Ralmetra.Events.UiEvents;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid
{
    public class DroidActivityKeyboardWatcher : PopupWindow
    {
        private const int NoCutoutHeight = 0;
        
        private Optional.Option<View> _resizeableView;
        private Optional.Option<Activity> _activity;
        /// <summary>
        /// None until the first layout, which records a height without publishing it.
        /// </summary>
        private Optional.Option<int> _lastKeyboardHeight;

        public DroidActivityKeyboardWatcher(Activity activity) : base(activity)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            _activity = activity.Some();

            ContentView = View.Inflate(activity, Resource.Layout.resize_layout, null);
            ContentView.SomeNotNull().MatchSome(contentView =>
            {
                _resizeableView = contentView.FindViewById(Resource.Id.resizeableLayout).SomeNotNull();
            });

            // AdjustResize lets the popup's window shrink above the keyboard, which moves the
            // visible frame bottom that HandleGlobalLayout measures.
            SoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysVisible;
            InputMethodMode = InputMethod.Needed;
            // The popup is zero width and full height, since only the vertical resize matters for
            // the measurement.
            Width = NoCutoutHeight;
            Height = ViewGroup.LayoutParams.MatchParent;
        }
        
        public DroidActivityKeyboardWatcher(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private static int GetScreenHeight(Activity activity)
        {
            Optional.Option<IWindowManager> vWindowManager = activity.WindowManager.SomeNotNull();
            Optional.Option<Display> vDisplayData = vWindowManager.FlatMap(wm => wm.DefaultDisplay.SomeNotNull());
            return vDisplayData.Map(defaultDisplay =>
            {
                var size = new Point();
                defaultDisplay.GetSize(size);
                return size.Y;
            }).ValueOrFailure();
        }
        private static int GetTopCutoutHeight(Activity activity)
        {
            // Display cutouts exist only from API 28 (P); earlier versions count none.
            if (Build.VERSION.SdkInt < BuildVersionCodes.P)
                return NoCutoutHeight;

            var vDecorView = activity.Window.SomeNotNull().FlatMap(x => x.DecorView.SomeNotNull());
            var vInsets = vDecorView.FlatMap(x => x.RootWindowInsets.SomeNotNull());
            var vDisplayCutout = vInsets.FlatMap(x => x.DisplayCutout.SomeNotNull());

            // Sums the heights of cutout rectangles that touch the top edge; a missing window,
            // decor view, insets or cutout gives zero.
            return vDisplayCutout.Map(displayCutout => displayCutout.BoundingRects
                    .Where(r => r.Top == 0)
                    .Select(r => r.Bottom - r.Top)
                    .Sum())
                .ValueOr(NoCutoutHeight);
        }

        private static int GetVisibleViewBottom(View view)
        {
            var visibleDisplayFrame = new Rect();
            view.GetWindowVisibleDisplayFrame(visibleDisplayFrame);
            return visibleDisplayFrame.Bottom;
        }

        public void OnResume()
        {
            this.LogDebug($"OnResume");
            GetParentView().MatchSome(InitPostResume);
        }

        private Optional.Option<View> GetParentView() 
        {
            return _activity.FlatMap(x => x.FindViewById(global::Android.Resource.Id.Content).SomeNotNull());
        }

        private void InitPostResume(View parentView) 
        {
            parentView.Post(() => 
            {
                AttachLayoutObserver();
                TryShowWindow(parentView);
            });
        }
        
        private void TryShowWindow(View parentView) 
        {
            Optional.Option<IBinder> token = parentView.WindowToken.SomeNotNull();
            // A null token means the view is not attached yet, and a popup that is already showing
            // is not shown twice.
            token = token.Filter(_ => !IsShowing);
            token.MatchSome(_ =>
            {
                ShowAtLocation(parentView, GravityFlags.NoGravity, NoCutoutHeight, NoCutoutHeight);
            });
        }

        public void OnPause()
        {
            this.LogDebug($"OnPause");
            DetachLayoutObserver();
            Dismiss();
        }

        private void AttachLayoutObserver()
        {
            _resizeableView.MatchSome(v => v.ViewTreeObserver.SomeNotNull().MatchSome(o => o.GlobalLayout += HandleGlobalLayout));
        }

        private void DetachLayoutObserver()
        {
            _resizeableView.MatchSome(v => v.ViewTreeObserver.SomeNotNull().MatchSome(o => o.GlobalLayout -= HandleGlobalLayout));
        }

        private void HandleGlobalLayout(object sender, EventArgs e)
        {
            _activity.Merge(_resizeableView).MatchSome(av =>
            {
                var (activity, view) = av;

                // Example: a 2000 px screen plus an 80 px top cutout, minus a visible bottom of
                // 1280 px, gives 800 px; with PixelRatio 2.5, the cast yields 320.
                int height = GetScreenHeight(activity) + GetTopCutoutHeight(activity) - GetVisibleViewBottom(view);

                var keyboardScaledHeight = (int)(height / DroidScreenInfo.Instance.PixelRatio);

                // Publishes only when a previous value exists and differs, so the first layout and
                // unchanged heights emit nothing.
                _lastKeyboardHeight.Filter(last => last != keyboardScaledHeight).MatchSome(last => { KeyboardHeightChanged.Publish(keyboardScaledHeight); });
                _lastKeyboardHeight = keyboardScaledHeight.Some();
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the layout handler and clears the stored references before the base releases
            // the Java peer.
            if (disposing)
            {
                DetachLayoutObserver();
                _resizeableView = Optional.Option.None<View>();
                _activity = Optional.Option.None<Activity>();
            }

            base.Dispose(disposing);
        }
    }
}
