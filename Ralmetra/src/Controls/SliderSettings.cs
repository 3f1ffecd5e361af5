/*
 * A seek bar that maps its integer progress onto evenly spaced double values from a minimum up to
 * a maximum, and draws its own track, tick marks, thumb and value label. Setup must run first: it
 * fixes the range and step count, sets Max, and hooks ProgressChanged, which writes back through
 * Value. The Value setter snaps to the nearest step, raises ValueChanged and moves the progress.
 * Attach and detach re-hook and unhook the progress handler.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content.Res;
using Android.Util;
using Android.Widget;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Helpers;
using Ralmetra.Mobile.IoC;
using System;
using Color = global::Android.Graphics.Color;
using Paint = global::Android.Graphics.Paint;
using Rect = global::Android.Graphics.Rect;

namespace Ralmetra.Controls
{
  public class SliderSettings : global::Android.Widget.SeekBar
  {
    public event EventHandler<ValueChangedEventArgs> ValueChanged;

    protected double _minValue;
    protected double _maxValue = 100;
    protected double _step = 1;
    protected double _value;
    protected int _steps;
    protected int _width = 1;
    protected int _height = 1;
    protected bool _afterSetup;
    protected string _valueSuffix = string.Empty;

    private Func<double, double> _labelFunc = null;

    public double MinValue { get { return _minValue; } }
    public double MaxValue { get { return _maxValue; } }
    public double Step { get { return _step; } }
    // rounded to nearest matching value
    public double Value 
    { 
      get { return _value; } 
      set
      {
        // Clamps, then scans all steps for the nearest. With min 0, step 0.5 and a value of 1.3,
        // step 3 (1.5) is 0.2 away and step 2 (1.0) is 0.3 away, so Value becomes 1.5. On a tie
        // the lower step wins, because only a strictly smaller offset replaces it.
        double v = Math.Min(Math.Max(_minValue, value), _maxValue);

        // find nearest matching value
        double minOffset = double.MaxValue;
        int matchedStep = -1;
        for (int i = 0; i <= _steps; ++i)
        {
          double stepValue = _minValue + i * _step;
          double offset = Math.Abs(v - stepValue);
          if (offset < minOffset)
          {
            matchedStep = i;
            minOffset = offset;
          }
        }

        _value = _minValue + matchedStep * _step;

        // ValueChanged fires on every set, even when the snapped value is unchanged.
        if (ValueChanged != null)
          ValueChanged(this, new ValueChangedEventArgs(_value));

        // The handler is removed while Progress is written, so the resulting ProgressChanged does
        // not call back into this setter.
        ProgressChanged -= SliderSettings_ProgressChanged;
        Progress = matchedStep;
        ProgressChanged += SliderSettings_ProgressChanged;
      }
    }
    public string ValueSuffix { get { return _valueSuffix; } }

    public class ValueChangedEventArgs : EventArgs
    {
      public readonly double Value;

      public ValueChangedEventArgs(double value)
      {
        this.Value = value;
      }
    }


    public SliderSettings(Context context) : base(context) { Initialize(context); }

    public SliderSettings(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }

    public SliderSettings(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

    public SliderSettings(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Initialize(context); }

    public SliderSettings(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public void Setup(float min, float max, float step, string valueSuffix)
    {
      // Later calls are ignored, including the Setup call from the labelFunc overload, which has
      // already stored its label function by then.
      if (_afterSetup)
        return;

      if (min < 0)
        throw new ArgumentOutOfRangeException("min < 0");
      if (max < 0)
        throw new ArgumentOutOfRangeException("max < 0");
      if (max < min)
        throw new ArgumentException("max < min");
      if (step <= 0)
        throw new ArgumentOutOfRangeException("step <= 0");

      _minValue = min;
      _step = step;

      // The maximum is the last step reached from min without passing max: min 1, max 10 and step
      // 4 give 1, 5, 9, so _maxValue is 9 and _steps is 2.
      _maxValue = min;
      _steps = 0;

      while (_maxValue + step <= max)
      {
        _maxValue += step;
        _steps++;
      }

      // Progress runs from 0 to _steps, one unit per step.
      Max = _steps;

      _valueSuffix = valueSuffix;

      ProgressChanged += SliderSettings_ProgressChanged;

      _afterSetup = true;
    }

    public void Setup(float min, float max, float step, Func<double,double> labelFunc, string valueSuffix)
    {
      _labelFunc = labelFunc;
      Setup(min, max, step, valueSuffix); 
    }

    protected override void OnAttachedToWindow()
    {
      base.OnAttachedToWindow();

      if (_afterSetup)
      {
        // Removing the handler before adding it keeps a single subscription across repeated
        // attaches.
        ProgressChanged -= SliderSettings_ProgressChanged;
        ProgressChanged += SliderSettings_ProgressChanged;
      }

      Initialize(Context);
    }

    protected override void OnDetachedFromWindow()
    {
      // After detach the slider no longer reacts to progress changes until it is attached
      // again.
      ProgressChanged -= SliderSettings_ProgressChanged;

      base.OnDetachedFromWindow();
    }

    protected void Initialize(Context context)
    {
      if (context == null)
        return;

      ThumbOffset = 0;
    }

    private void SliderSettings_ProgressChanged(object sender, global::Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
      Value = _minValue + _step * e.Progress;
    }

    protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
    {
      base.OnSizeChanged(w, h, oldw, oldh);

      _width = w;
      _height = h;
    }

    protected override void OnDraw(Canvas canvas)
    {
      // Nothing is drawn before Setup or before a size is known.
      if (!_afterSetup || _width == 0 || _height == 0)
        return;

      try
      {
        var button = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.settings_slider_button, null);
        button.SetColorFilter(null);
        SetThumb(button);

        using (var paint = new Paint(PaintFlags.AntiAlias) { Color = new Color(200, 200, 200), StrokeWidth = 2 })
        {
          canvas.DrawLine(0, _height / 2, _width, _height / 2, paint);

          if (_steps > 0)
          {
            // Tick spacing is in integer pixels. The _steps ticks start half a thumb width from
            // the left, so no tick is drawn at the final step position.
            var startx = (_width - button.IntrinsicWidth / 2) / _steps;
            for (var i = 0; i < _steps; ++i)
            {
              var x = button.IntrinsicWidth / 2 + i * startx;
              var y = _height / 2;
              canvas.DrawLine(x, y - 3, x, y + 3, paint);
            }
          }
        }

        // The thumb's left edge moves linearly over the width minus the thumb width: progress 1 of
        // 4 on a 400 px view with a 40 px thumb puts it at 90.
        var cx = ((float)Progress / Max) * (_width - button.IntrinsicWidth);
        button.SetBounds((int)cx, 0, button.IntrinsicWidth + (int)cx, button.IntrinsicHeight);
        button.Draw(canvas);

        var xloc = ((float)Progress / Max) * (Width - button.IntrinsicWidth);
        var text = string.Format("{0}{1}", _labelFunc != null ? _labelFunc(_value) : _value, _valueSuffix);
        var bounds = new Rect();

        using (var txtPaint = PaintHelper.PrepareForText("DroidSerif-Bold.ttf", Resources.GetDimensionPixelSize(Resource.Dimension.font_size_18sp), Color.White, Paint.Align.Left))
        {
          txtPaint.GetTextBounds(text, 0, text.Length, bounds);
          // The label is centred horizontally on the thumb and vertically around the thumb's
          // middle.
          canvas.DrawText(text, (float)(xloc + (button.IntrinsicWidth / 2) - bounds.Width() / 2), (float)(button.IntrinsicHeight / 2 + bounds.Height() / 2 - 2), txtPaint);
        }
      }
      catch (System.Exception e)
      {
        // Drawing errors are reported to the log service instead of propagating.
        IoCContainer.Instance.Resolve<ILogService>().Report(e, "Log", "Warinng");
      }
    }
  }
}
