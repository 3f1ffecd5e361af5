// Stand-in for Mono.Android's Android.Widget.ProgressBar: a progress within 0..Max (or a spinner
// when indeterminate) and its tints.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ProgressBar : View
	{
		int _max = 100;
		int _min;
		int _progress;

		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool Indeterminate { get; set; }

		public int Max
		{
			get => _max;
			set
			{
				_max = Math.Max(_min, value);
				if (_progress > _max)
					SetProgressCore(_max, false);
			}
		}

		public int Min
		{
			get => _min;
			set
			{
				_min = Math.Min(_max, value);
				if (_progress < _min)
					SetProgressCore(_min, false);
			}
		}

		/// <summary>Values outside Min..Max are pulled into it, as Android's.</summary>
		public int Progress
		{
			get => _progress;
			set => SetProgressCore(value, false);
		}

		public void SetProgress(int progress, bool animate) => SetProgressCore(progress, false);

		internal void SetProgressCore(int progress, bool fromUser)
		{
			progress = Math.Max(_min, Math.Min(_max, progress));
			if (progress == _progress)
				return;
			_progress = progress;
			OnProgressRefresh(progress, fromUser);
			Invalidate();
		}

		private protected virtual void OnProgressRefresh(int progress, bool fromUser) { }

		public Drawable ProgressDrawable { get; set; }
		public Drawable IndeterminateDrawable { get; set; }
		public ColorStateList ProgressTintList { get; set; }
		public PorterDuff.Mode ProgressTintMode { get; set; }
		public ColorStateList ProgressBackgroundTintList { get; set; }
		public PorterDuff.Mode ProgressBackgroundTintMode { get; set; }
		public ColorStateList IndeterminateTintList { get; set; }
	}
}
