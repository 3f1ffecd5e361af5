/*
 * Routes touches on an Android view through a GestureDetector, so a long press runs the optional
 * long-press action and a single tap runs the tap action; Click events also run the tap action.
 * Attach must be called before touches arrive, because it creates the listener and the detector
 * and subscribes to Click and Touch. Detach unsubscribes, disposes the detector and drops the
 * view. While handling touches, the class also mirrors the pressed state onto the view and onto a
 * parent whose background is a ripple.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Renderers.Effects;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers.Effects
{
    internal class DroidLongPressedEffect
    {
        private View _view;
        private CustomGestureListener _customGestureListener;
        private GestureDetector _gestureDetector;

        /// <summary>
        /// None means a long press triggers nothing beyond the detector's own handling.
        /// </summary>
        private Option<Action> LongPressAction { get; }
        private Action SingleTapUpAction { get; }

        public DroidLongPressedEffect(View view, Option<Action> longPressAction, Action singleTapUpAction)
        {
            _view = view;
            LongPressAction = longPressAction;
            SingleTapUpAction = singleTapUpAction;
        }

        public void Attach()
        {
            _customGestureListener = new CustomGestureListener(this);

            _gestureDetector = new GestureDetector(_view.Context, _customGestureListener);

            _view.Click += HandleAccessibilityClick;
            _view.Touch += HandleTouch;
        }

        public void Detach()
        {
            if (_view != null)
            {
                _view.Click -= HandleAccessibilityClick;
                _view.Touch -= HandleTouch;
                _view = null;
            }

            _gestureDetector?.Dispose();
            _gestureDetector = null;

            _customGestureListener = null;
        }

        /// <summary>
        /// Runs the tap action for a Click event; SomeNotNull skips a null action.
        /// </summary>
        private void HandleAccessibilityClick(object sender, EventArgs e)
        {
            this.LogDebug(nameof(HandleAccessibilityClick));

            SingleTapUpAction.SomeNotNull().MatchSome(x => x());
        }

        /// <summary>
        /// Down sets pressed, while Up and Cancel clear it; other actions such as Move leave it
        /// unchanged. Every event, whatever its action, is then passed to the detector.
        /// </summary>
        private void HandleTouch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    _view.Pressed = true;
                    ApplyPressedToParent(true);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    _view.Pressed = false;
                    ApplyPressedToParent(false);
                    break;
            }

            try
            {
                _gestureDetector.OnTouchEvent(e.Event);
            }
            catch (ObjectDisposedException)
            {
                // A disposed detector is replaced with a new one on the same listener, and the
                // same event is fed to it, so gesture recognition continues.
                _gestureDetector = new GestureDetector(_view.Context, _customGestureListener);
                _gestureDetector.OnTouchEvent(e.Event);
            }
        }

        /// <summary>
        /// Only the direct parent is affected, and only when its background type is exactly
        /// RippleDrawable, since the check compares types for equality. Setting pressed on it lets
        /// its ripple show.
        /// </summary>
        private void ApplyPressedToParent(bool isPressed)
        {
            var panentView
                = (_view.Parent as View)
                    .SomeNotNull()
                    .Filter(v => v.Background?.GetType() == typeof(global::Android.Graphics.Drawables.RippleDrawable));

            panentView.MatchSome(v => { v.Pressed = isPressed; });
        }

        /// <summary>
        /// Holds a back-reference to the effect, so the actions are read at the moment a gesture is
        /// recognized.
        /// </summary>
        private class CustomGestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly DroidLongPressedEffect _effect;

            public CustomGestureListener(DroidLongPressedEffect effect)
            {
                _effect = effect;
            }

            /// <summary>
            /// This constructor leaves _effect null.
            /// </summary>
            public CustomGestureListener(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public override void OnLongPress(MotionEvent e)
            {
                base.OnLongPress(e);
                _effect.LongPressAction.MatchSome(a => a());
            }

            public override bool OnSingleTapUp(MotionEvent e)
            {
                _effect.SingleTapUpAction?.Invoke();
                // Returns the base result, so whether the detector treats the tap as consumed is
                // left to the default.
                return base.OnSingleTapUp(e);
            }
        }
    }
}
