// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.Widget.AppCompatCheckBox: a check box (the platform
// widget's stand-in does the work; AppCompat only tints it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.AppCompat.Widget
{
	public partial class AppCompatCheckBox : Android.Widget.CheckBox
	{
		public AppCompatCheckBox(Context context) : base(context) { }
		public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AppCompatCheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected AppCompatCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
