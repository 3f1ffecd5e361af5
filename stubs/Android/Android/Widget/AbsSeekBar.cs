// Stand-in for Mono.Android's Android.Widget.AbsSeekBar: a progress bar with a thumb the user drags.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public abstract partial class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Thumb { get; private set; }
		public ColorStateList ThumbTintList { get; set; }
		public int ThumbOffset { get; set; }

		public virtual void SetThumb(Drawable thumb) => Thumb = thumb;
	}
}
