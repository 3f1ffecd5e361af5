// Stand-in for Mono.Android's Android.Widget.RatingBar: a rating in stars (steps of StepSize).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class RatingBar : AbsSeekBar
	{
		int _numStars = 5;
		float _stepSize = 0.5f;

		public RatingBar(Context context) : base(context) { Max = 10; }
		public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { Max = 10; }
		public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Max = 10; }
		public RatingBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Max = 10; }
		protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Max = 10; }

		public bool IsIndicator { get; set; }

		public int NumStars
		{
			get => _numStars;
			set
			{
				if (value <= 0)
					return;
				_numStars = value;
				Max = (int)Math.Ceiling(_numStars / _stepSize);
			}
		}

		public float StepSize
		{
			get => _stepSize;
			set
			{
				if (value <= 0)
					return;
				var rating = Rating;
				_stepSize = value;
				Max = (int)Math.Ceiling(_numStars / _stepSize);
				Rating = rating;
			}
		}

		public float Rating
		{
			get => Progress * _stepSize;
			set => SetProgressCore((int)Math.Round(value / _stepSize), false);
		}

		/// <summary>The user sets a rating (a front end calls this).</summary>
		public void Rate(float rating)
		{
			if (!IsIndicator)
				SetProgressCore((int)Math.Round(rating / _stepSize), true);
		}

		public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

		private protected override void OnProgressRefresh(int progress, bool fromUser) =>
			RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, progress * _stepSize, fromUser));

		public class RatingBarChangeEventArgs : EventArgs
		{
			public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
			{
				RatingBar = ratingBar;
				Rating = rating;
				FromUser = fromUser;
			}

			public RatingBar RatingBar { get; }
			public float Rating { get; }
			public bool FromUser { get; }
		}
	}
}
