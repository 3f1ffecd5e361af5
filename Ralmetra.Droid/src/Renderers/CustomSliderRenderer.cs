/*
 * Styles a slider with the element's colours, thumb drawable and padding. When the element is
 * marked precise, it replaces the stock touch handling with relative dragging whose speed drops as
 * the finger moves away vertically. Touch events drive a small state machine: down or a qualifying
 * move starts tracking, every tracked event moves the thumb by the horizontal distance since the
 * last event, and up or cancel stops it. Start and stop also run the element's seek commands and
 * set _isDragging, which decides how later moves and lifts are handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Optional;
using Microsoft.Maui.Controls;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

namespace Ralmetra.Droid.Renderers
{
    public class CustomSliderRenderer : SliderRenderer
    {
        /// <summary>
        /// Platform distance in pixels a finger may travel before movement counts as a drag; it is
        /// compared with the touch x in the move case.
        /// </summary>
        private readonly double _scaledTouchSlop;
        /// <summary>
        /// Maps vertical distance from the first touch, in pixels, to a speed multiplier; distances
        /// below 100 keep full speed.
        /// </summary>
        private readonly Dictionary<int, float> _speedFactors;
        /// <summary>
        /// Exact fractional progress. The seek bar stores only an integer, so small slow-speed
        /// deltas accumulate here instead of being lost to rounding.
        /// </summary>
        private float _newProgFloat;
        private float _lastX;
        private float _initialY;
        private bool _isDragging;
        private float _factor;

        public CustomSliderRenderer(Context context) : base(context)
        {
            _scaledTouchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
            _speedFactors = new Dictionary<int, float>
            {
                { 100, 0.5f },
                { 300, 0.25f }
            };
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            var color = ((CustomSlider)e.NewElement).Color.ToAndroid();
            var colorStates = ColorStateList.ValueOf(color);

            var progressBackground = ((CustomSlider)e.NewElement).ProgressBackgroundColor.ToAndroid();

            Control.SetThumb(Context.GetDrawableCompat(Resource.Drawable.slider_thumb));
            Control.ProgressTintList = colorStates;
            Control.ProgressTintMode = PorterDuff.Mode.SrcIn;
            Control.ProgressBackgroundTintList = ColorStateList.ValueOf(progressBackground);
            Control.ProgressBackgroundTintMode = PorterDuff.Mode.SrcIn;

            SetCustomPadding(e);

            Control.Touch += OnTouchEvent;
        }

        private void SetCustomPadding(ElementChangedEventArgs<Slider> e)
        {
            var padding = ((CustomSlider)e.NewElement).Padding.ToAndroid(Context);
            Control.SetPadding((int)padding.Left, (int)padding.Top, (int)padding.Right, (int)padding.Bottom);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Ralmetra.Controls.CustomSlider.ProgressBackgroundColorProperty.PropertyName)
            {
                UpdateProgressBackground((CustomSlider)sender);
            }
        }

        private void UpdateProgressBackground(CustomSlider slider)
        {
            var progressBackground = ColorStateList.ValueOf(slider.ProgressBackgroundColor.ToAndroid());
            Control.ProgressBackgroundTintList = progressBackground;
            Control.ProgressBackgroundTintMode = PorterDuff.Mode.SrcIn;
        }

        private void OnTouchEvent(object sender, TouchEventArgs e)
        {
            // Non-precise sliders leave the event unhandled, so the stock seek bar handles it.
            if (!((CustomSlider)Element).IsPrecise)
            {
                e.Handled = false;
                return;
            }

            if (!Enabled)
            {
                return;
            }

            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    if (Control.Thumb != null)
                    {
                        Invalidate(Control.Thumb.Bounds);
                    }

                    _newProgFloat = Control.Progress;
                    // Starts from the finger's position, so the first track adds no delta; the thumb
                    // moves by relative drag and does not jump to the touch point.
                    _lastX = e.Event.GetX();
                    _initialY = e.Event.GetY();

                    OnStartTrackingTouch();
                    TrackTouchEvent(e.Event);
                    AttemptClaimDrag();
                    break;
                case MotionEventActions.Move:
                    if (_isDragging)
                    {
                        TrackTouchEvent(e.Event);
                    }
                    else
                    {
                        var x = e.Event.GetX();
                        if (Math.Abs((double)x) > _scaledTouchSlop)
                        {
                            Pressed = true;
                            if (Control.Thumb != null)
                            {
                                Invalidate(Control.Thumb.Bounds);
                            }

                            OnStartTrackingTouch();
                            TrackTouchEvent(e.Event);
                            AttemptClaimDrag();
                        }
                    }
                    break;
                case MotionEventActions.Up:
                    if (_isDragging)
                    {
                        TrackTouchEvent(e.Event);
                        OnStopTrackingTouch();
                        Pressed = false;
                    }
                    else
                    {
                        // When no drag is active, the lift is treated as a complete one-shot seek:
                        // start, one tracked move and stop, so both seek commands still run.
                        OnStartTrackingTouch();
                        TrackTouchEvent(e.Event);
                        OnStopTrackingTouch();
                    }
                    Invalidate();
                    break;
                case MotionEventActions.Cancel:
                    // Cancel stops tracking without a final tracked move, so the thumb keeps its
                    // last position.
                    if (_isDragging)
                    {
                        OnStopTrackingTouch();
                        Pressed = false;
                    }
                    Invalidate();
                    break;
            }

            // Marked handled for precise sliders so the stock seek bar does not also move the
            // thumb to the touch point.
            e.Handled = true;
        }

        private void OnStartTrackingTouch()
        {
            _isDragging = true;
            var slider = (CustomSlider)Element;
            slider.SeekStartCommand.SomeNotNull().MatchSome(command => command.Execute(null));
        }

        private void OnStopTrackingTouch()
        {
            _isDragging = false;
            var slider = (CustomSlider)Element;
            slider.SeekEndCommand.SomeNotNull().MatchSome(command => command.Execute(null));
        }

        private void TrackTouchEvent(MotionEvent e)
        {
            var width = Width - PaddingLeft - PaddingRight;
            var y = e.GetY();
            var x = e.GetX();
            var distanceY = Math.Abs(_initialY - y);

            // Picks the largest threshold not above the vertical distance. For example, 150 px
            // matches 100 and gives 0.5, and 350 px gives 0.25. A distance of 40 px matches
            // nothing, so FirstOrDefault yields a value of 0 and the factor falls back to 1.
            _factor = _speedFactors?
                          .OrderByDescending(factor => factor.Key)
                          .FirstOrDefault(item => distanceY >= item.Key).Value is float value && value > 0
                ? value
                : 1f;

            // Past the left padding at full speed, the thumb snaps to 0 and the anchor moves to
            // the track edge; at reduced speed, progress and anchor stay as they were.
            if (x < PaddingLeft)
            {
                Control.Progress = _factor == 1f ? 0 : Control.Progress;
                if (_factor == 1f)
                {
                    _newProgFloat = Control.Progress;
                    _lastX = PaddingLeft;
                }
            }
            else if (x > Width - PaddingRight)
            {
                Control.Progress = _factor == 1f ? Control.Max : Control.Progress;
                if (_factor == 1f)
                {
                    _newProgFloat = Control.Progress;
                    _lastX = Width - PaddingRight;
                }
            }
            else
            {
                var newProg = _newProgFloat;
                var distance = x - _lastX;
                // Converts pixels to progress units scaled by speed; e.g. a 500 px track, Max 1000
                // and a 20 px move at factor 0.25 add 20 × 1000 / 500 × 0.25 = 10, which is then
                // clamped to 0..Max.
                var progressDelta = (distance * Control.Max / width * _factor);
                _newProgFloat = Math.Max(0f, Math.Min(Control.Max, newProg + progressDelta));

                // Floor keeps progress from rounding up ahead of the fractional value, while
                // _newProgFloat keeps the remainder for the next move.
                Control.Progress = (int)Math.Floor(_newProgFloat);
                _lastX = x;
            }
        }

        private void AttemptClaimDrag()
        {
            // Stops scrolling parents from intercepting the rest of the gesture, so the horizontal
            // drag stays with the slider.
            Parent?.RequestDisallowInterceptTouchEvent(true);
        }
    }
}
