/*
 * A SeekBar with its own touch handling, where the vertical distance a finger has moved from its
 * starting point slows the thumb. SpeedFactors maps distance thresholds to multipliers applied to
 * horizontal movement. OnTouchEvent drives the _isDragging state through OnStartTrackingTouch,
 * TrackTouchEvent and OnStopTrackingTouch, which notify the listener kept by
 * SetOnSeekBarChangeListener. Progress accumulates in a float so that small scaled moves add up
 * across events.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Controls
{
	public class CustomSpeedSeekBar : global::Android.Widget.SeekBar
	{
		global::Android.Widget.SeekBar.IOnSeekBarChangeListener _listener;
		bool _isDragging;
		float _initialY;
		/// <summary>
		/// Set only by the two-argument constructor; with the other constructors it stays 0.
		/// </summary>
		int _scaledTouchSlop;
		private float _factor = 1;
		private float _newProgFloat;
		/// <summary>
		/// The last X position that progress was computed from. It is seeded on Down from the
		/// thumb's position, not the finger's.
		/// </summary>
		private float _lastX;

		private Drawable _thumb;
		/// <summary>
		/// The thumb is kept so its bounds can be invalidated when the bar is pressed.
		/// </summary>
		public override void SetThumb(Drawable thumb)
		{
			base.SetThumb(thumb);
			_thumb = thumb;			
		}

		public Dictionary<int,float> SpeedFactors { get; set; }

		protected CustomSpeedSeekBar(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public CustomSpeedSeekBar(Context context) : base(context)
		{
		}

		public CustomSpeedSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			_scaledTouchSlop = ViewConfiguration.Get(context).ScaledTouchSlop;
		}

		public CustomSpeedSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (!Enabled) return false;

			switch (e.Action)
			{
				case MotionEventActions.Down:
					Pressed = true;
		
					if (_thumb != null)
					{
						Invalidate(_thumb.Bounds);
					}
					_newProgFloat = Progress;
					// Seeds _lastX with the thumb's pixel position. For example, progress 50 of
					// 100 with content width 400 and left padding 20 gives 220. The first track
					// then moves progress by the finger's distance from the thumb.
					_lastX = (Progress / (float)Max) * (Width - PaddingLeft - PaddingRight) + PaddingLeft;

					_initialY = e.GetY();
					OnStartTrackingTouch();
					TrackTouchEvent(e);
					AttemptClaimDrag();
					break;
				case MotionEventActions.Move:
					// A drag that has not started yet begins once the pointer's X coordinate
					// exceeds _scaledTouchSlop.
					if (_isDragging)
					{
						TrackTouchEvent(e);
					}
					else if (System.Math.Abs(e.GetX()) > _scaledTouchSlop)
					{
						Pressed = true;
						if (_thumb != null)
						{
							Invalidate(_thumb.Bounds);
						}
						OnStartTrackingTouch();
						TrackTouchEvent(e);
						AttemptClaimDrag();
					}
					break;
				case MotionEventActions.Up:
					if (_isDragging)
					{
						TrackTouchEvent(e);
						OnStopTrackingTouch();
						Pressed = false;
					}
					else {
						// A release without a drag is treated as a one-shot drag, so the listener
						// still sees both start and stop.
						OnStartTrackingTouch();
						TrackTouchEvent(e);
						OnStopTrackingTouch();
					}


					Invalidate();
					break;
				case MotionEventActions.Cancel:
					if (_isDragging)
					{
						OnStopTrackingTouch();
						Pressed = false;
					}
					Invalidate();
					break;
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Goes through the override, so _listener is cleared as well.
				SetOnSeekBarChangeListener(null);
			}

			base.Dispose(disposing);
		}

		protected virtual void OnStartTrackingTouch()
		{
			_isDragging = true;

			if (_listener != null)
			{
				_listener.OnStartTrackingTouch(this);
			}
		}

		public override void SetOnSeekBarChangeListener(global::Android.Widget.SeekBar.IOnSeekBarChangeListener l)
		{
			_listener = l;
			base.SetOnSeekBarChangeListener(l);
		}

		protected virtual void OnStopTrackingTouch()
		{
			_isDragging = false;

			if (_listener != null)
			{
				_listener.OnStopTrackingTouch(this);
			}
		}

		void TrackTouchEvent(MotionEvent e)
		{
			int width = Width - PaddingLeft - PaddingRight;

			var y = e.GetY();
			var x = e.GetX();
			var distanceY = System.Math.Abs(_initialY - y);
			// Keys are thresholds: after sorting them in descending order, the first key not above
			// distanceY wins. Example: with {0:1, 50:0.5, 150:0.1} and distanceY 80, the factor is
			// 0.5. No match yields the default pair with value 0, and a null dictionary yields
			// null; both fall back to 1.
			var factor = SpeedFactors?.OrderByDescending(entry => entry.Key).FirstOrDefault(item => distanceY >= item.Key).Value;
			_factor = factor != null && factor > 0 ? (float)factor : 1;	

			if (x < PaddingLeft)
			{
				// Past an edge, progress snaps to 0 or Max only at full speed. When slowed it
				// stays where it is, and _lastX is not updated.
				Progress = _factor == 1 ? 0 : Progress;
			}
			else if (x > Width - PaddingRight)
			{
				Progress = _factor == 1 ? Max : Progress;
			}
			else
			{
				float prog = _newProgFloat;
				// Example: with Max 100, content width 500, a 50-pixel move and factor 0.5, the
				// float progress grows by 5.
				float progIncrease = ((x - _lastX) * Max / width) * _factor;
				_newProgFloat = prog + progIncrease;
				// The float keeps the fractional remainder so slow moves still add up, while
				// Progress gets the floor.
				Progress = (int)System.Math.Floor(_newProgFloat);
				_lastX = x;
			}
		}
	
		void AttemptClaimDrag()
		{
			if (Parent != null)
			{
				// Stops a scrolling parent from taking over the gesture in the middle of a drag.
				Parent.RequestDisallowInterceptTouchEvent(true);
			}
		}
	}
}
