// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.AppCompatSeekBar: a seek bar (the platform
// widget's stand-in does the work; AppCompat only tints it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class AppCompatSeekBar : Android.Widget.SeekBar
	{
		public AppCompatSeekBar(Context context) : base(context) { }
		public AppCompatSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
