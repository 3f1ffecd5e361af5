// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.AppCompatImageView: an image view (the platform
// widget's stand-in does the work; AppCompat only tints it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class AppCompatImageView : Android.Widget.ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
