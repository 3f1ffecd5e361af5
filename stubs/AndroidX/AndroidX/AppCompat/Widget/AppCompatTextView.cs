// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.AppCompatTextView: a text view (the platform
// widget's stand-in does the work; AppCompat only tints it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class AppCompatTextView : Android.Widget.TextView
	{
		public AppCompatTextView(Context context) : base(context) { }
		public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
