// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.AppCompatButton: a button (the platform
// widget's stand-in does the work; AppCompat only tints it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class AppCompatButton : Android.Widget.Button
	{
		public AppCompatButton(Context context) : base(context) { }
		public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
