using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Canvas = Android.Graphics.Canvas;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using RectF = Android.Graphics.RectF;
using View = Android.Views.View;

namespace Ralmetra.Controls
{
	/// <summary>
	/// The "today" screen's clock: a dial filled to Value out of MaxValue (today's reading minutes out of an hour).
	/// Run sweeps the hand from zero up to Value, a step each FrameMillis; Stop ends the sweep where it stands.
	/// </summary>
	public class Clock : View
	{
		private const int FrameMillis = 20;

		private readonly Paint _dialPaint = new Paint { Color = Color.LightGray };
		private readonly Paint _handPaint = new Paint { Color = Color.Rgb(0x3f, 0x8f, 0xd2) };
		private readonly Paint _textPaint = new Paint { Color = Color.DarkGray, TextSize = 48 };
		private Handler _handler;

		public Clock(Context context) : base(context) { }
		public Clock(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Clock(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected Clock(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int MaxValue { get; set; } = 60;

		public int Value { get; set; }

		/// <summary>The value the hand shows now (it reaches Value as the sweep ends).</summary>
		public int ShownValue { get; private set; }

		public bool IsRunning => _handler != null;

		public void Run()
		{
			Stop();
			ShownValue = 0;
			Invalidate();
			_handler = new Handler();
			_handler.PostDelayed(Tick, FrameMillis);
		}

		public void Stop()
		{
			_handler?.RemoveCallbacks(Tick);
			_handler = null;
		}

		private void Tick()
		{
			if (_handler == null)
				return;
			if (ShownValue < Value)
			{
				ShownValue++;
				Invalidate();
			}
			if (ShownValue < Value)
				_handler.PostDelayed(Tick, FrameMillis);
			else
				_handler = null;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			var size = Math.Min(Width, Height);
			var oval = new RectF(0, 0, size, size);
			canvas.DrawArc(oval, 0, 360, true, _dialPaint);
			var max = Math.Max(1, MaxValue);
			canvas.DrawArc(oval, -90, 360f * Math.Min(ShownValue, max) / max, true, _handPaint);
			canvas.DrawText(ShownValue.ToString(), size / 2f, size / 2f, _textPaint);
		}
	}
}
