// Stand-in for Xamarin.Google.Android.Material's Google.Android.Material.Button.MaterialButton: a button
// (the platform button's stand-in does the work).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Google.Android.Material.Button
{
	public partial class MaterialButton : AndroidX.AppCompat.Widget.AppCompatButton
	{
		public MaterialButton(Context context) : base(context) { }
		public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public MaterialButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected MaterialButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
