using System;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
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
	/// The statistics screen's bar chart of the last seven days: slot 0 holds the day seven days before today and
	/// slot 6 the day before (the order MainScreenStatisticsFragment fills it in). InitialWithAnimation starts the
	/// bars at zero, and each NextStep grows them by one of Steps steps to their full height.
	/// </summary>
	public class Histogram : View
	{
		public const int Steps = 50;
		private const int Days = 7;

		private readonly int[] _values = new int[Days];
		private readonly Paint _barPaint = new Paint { Color = Color.Rgb(0x3f, 0x8f, 0xd2) };
		private readonly Paint _textPaint = new Paint { Color = Color.Gray, TextSize = 24 };

		public Histogram(Context context) : base(context) { }
		public Histogram(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Histogram(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected Histogram(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public DayOfWeek CurrentDayOfWeek { get; set; } = DateTime.Now.DayOfWeek;

		/// <summary>The animation step shown, 0 to Steps.</summary>
		public int Step { get; private set; } = Steps;

		public int this[int index]
		{
			get => _values[index];
			set => _values[index] = Math.Max(0, value);
		}

		/// <summary>The day names under the bars, the oldest first, ending with the day before CurrentDayOfWeek.</summary>
		public string[] DayLabels { get; private set; } = new string[Days];

		public void InitialWithAnimation(Context context)
		{
			var names = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
			DayLabels = Enumerable.Range(0, Days).Select(i => names[((int)CurrentDayOfWeek + i) % Days]).ToArray();
			Step = 0;
			Invalidate();
		}

		public void NextStep()
		{
			if (Step >= Steps)
				return;
			Step++;
			Invalidate();
		}

		/// <summary>The height of a bar at the current step, the highest value filling <paramref name="fullHeight"/>.</summary>
		public float BarHeight(int index, float fullHeight)
		{
			var max = _values.Max();
			return max == 0 ? 0 : fullHeight * _values[index] / max * Step / Steps;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			var labelHeight = _textPaint.TextSize * 1.5f;
			var chartHeight = Height - labelHeight;
			var columnWidth = Width / (float)Days;
			for (var i = 0; i < Days; i++)
			{
				var left = i * columnWidth + columnWidth / 4;
				canvas.DrawRect(left, chartHeight - BarHeight(i, chartHeight), left + columnWidth / 2, chartHeight, _barPaint);
				if (DayLabels[i] != null)
					canvas.DrawText(DayLabels[i], left, Height - _textPaint.TextSize / 2, _textPaint);
			}
		}
	}
}
