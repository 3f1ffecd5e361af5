/*
 * Seek bar that handles touches itself when precise mode is on: the thumb moves by the finger's
 * horizontal delta instead of jumping to the touch point. Dragging the finger vertically away from
 * where it went down scales that delta down for finer control. With precise mode off, touches use
 * the standard seek bar handling. The listener is also kept in a field so this custom touch path
 * can raise the start and stop tracking callbacks itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Math = System.Math;

// ReSharper disable All
namespace Ralmetra.Droid.Renderers
{
  public class CustomSpeedSeekBar : AppCompatSeekBar
  {
    public override void SetThumb(Drawable thumb)
    {
      base.SetThumb(thumb);
      _thumb = thumb;
    }

    /// <summary>
    /// Maps vertical distance thresholds in pixels to delta scale factors: 100 or more halves the
    /// movement, and 300 or more quarters it.
    /// </summary>
    private static readonly Dictionary<int, float> SpeedFactors = new Dictionary<int, float>{ {100, 0.5f}, {300, 0.25f} };

    /// <summary>
    /// Movement needed before a move event starts a drag; set only by the two-argument constructor.
    /// </summary>
    private readonly int _scaledTouchSlop;

    private SeekBar.IOnSeekBarChangeListener _listener;

    private bool _isDragging;
    private float _initialY;
    /// <summary>
    /// Fractional progress carried across moves so that small deltas are not lost to the integer
    /// Progress.
    /// </summary>
    private float _newProgFloat;
    private float _factor = 1.0f;
    private float _lastX;
    private Drawable _thumb;
    private bool _isPrecise;

    protected CustomSpeedSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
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

    /// <summary>
    /// In precise mode every event is consumed by returning true.
    /// </summary>
    public override bool OnTouchEvent(MotionEvent e)
    {
      if (!_isPrecise)
      {
        return base.OnTouchEvent(e);
      }

      if (!Enabled)
      {
        return false;
      }

      switch (e.Action)
      {
        // On press, marks the view pressed, redraws the thumb area, starts tracking from the
        // current progress, and stops the parent from intercepting.
        case MotionEventActions.Down:
          Pressed = true;

          if (_thumb != null)
          {
            Invalidate(_thumb.Bounds);
          }

          _newProgFloat = Progress;
          // The last x is placed at the touch point, so the first track adds no delta. Movement is
          // then applied as a delta from the thumb, so the thumb does not jump to the finger.
          _lastX = e.GetX();
          _initialY = e.GetY();
          OnStartTrackingTouch();
          TrackTouchEvent(e);
          AttemptClaimDrag();
          break;
        case MotionEventActions.Move:
          if (_isDragging)
          {
            TrackTouchEvent(e);
          }
          else
          {
            var x = e.GetX();
            if (Math.Abs(x) > _scaledTouchSlop)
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
          }
          break;
        // A tap without a drag is still applied as one start, track and stop sequence.
        case MotionEventActions.Up:
          if (_isDragging)
          {
            TrackTouchEvent(e);
            OnStopTrackingTouch();
            Pressed = false;
          }
          else
          {
            OnStartTrackingTouch();
            TrackTouchEvent(e);
            OnStopTrackingTouch();
          }

          Invalidate();
          break;
        // Cancel leaves progress at its last tracked value.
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
        // Clearing through the override also drops the listener held in the field.
        SetOnSeekBarChangeListener(null);
      }

      base.Dispose(disposing);
    }

    protected virtual void OnStartTrackingTouch()
    {
      _isDragging = true;
      _listener?.OnStartTrackingTouch(this);
    }

    /// <summary>
    /// Stored as well as passed to the base, because the custom touch path raises the callbacks
    /// itself.
    /// </summary>
    public override void SetOnSeekBarChangeListener(SeekBar.IOnSeekBarChangeListener l)
    {
      _listener = l;
      base.SetOnSeekBarChangeListener(l);
    }

    protected virtual void OnStopTrackingTouch()
    {
      _isDragging = false;
      _listener?.OnStopTrackingTouch(this);
    }

    /// <summary>
    /// Turns horizontal movement since the last event into progress, scaled by how far the finger
    /// has moved vertically.
    /// </summary>
    private void TrackTouchEvent(MotionEvent e)
    {
      int width = Width - PaddingLeft - PaddingRight;
      float y = e.GetY();
      float x = e.GetX();
      float distanceY = Math.Abs(_initialY - y);

      // Checks the largest threshold first: a distanceY of 150 fails 300, matches 100 and gives
      // 0.5; a distanceY of 50 matches neither, so FirstOrDefault returns a default pair whose
      // Value is 0.
      _factor = SpeedFactors?
        .OrderByDescending(item => item.Key)
        .FirstOrDefault(item => distanceY >= item.Key)
        .Value ?? 1.0f;

      // That 0 ends up here and becomes the unscaled factor 1.
      if (_factor <= 0)
      {
        _factor = 1.0f;
      }
      
      // Past the padding at full speed, the bar snaps to its end and the anchor moves to the edge;
      // at a reduced factor, progress and anchor stay where they are.
      if (x < PaddingLeft)
      {
        Progress = _factor == 1.0f ? 0 : Progress;
        _newProgFloat = Progress;
        _lastX = _factor == 1.0f ? PaddingLeft : _lastX;
      }
      else if (x > Width - PaddingRight)
      {
        Progress = _factor == 1.0f ? Max : Progress;
        _newProgFloat = Progress;
        _lastX = _factor == 1.0f ? Width - PaddingRight : _lastX;
      }
      else
      {
        var newProg = _newProgFloat;
        var distance = x - _lastX;
        // Example: a width of 500, Max of 100 and a 50 px move at factor 0.5 give 50 * 100 / 500 *
        // 0.5 = 5 progress.
        var progressDelta = (float)((distance * Max) / width * _factor);
        _newProgFloat = Math.Max(0f, Math.Min((float)Max, newProg + progressDelta));
        // Progress takes the floor of the accumulated float, which is clamped to 0..Max on the
        // line above.
        Progress = (int)Math.Floor(_newProgFloat);
        _lastX = x;
      }
    }

    /// <summary>
    /// Keeps a scrolling parent from taking over the gesture in the middle of a drag.
    /// </summary>
    private void AttemptClaimDrag()
    {
      Parent?.RequestDisallowInterceptTouchEvent(true);
    }

    /// <summary>
    /// Takes effect from the next touch event.
    /// </summary>
    public void SetIsPrecise(bool isPrecise)
    {
      _isPrecise = isPrecise;
    }
  }
}
