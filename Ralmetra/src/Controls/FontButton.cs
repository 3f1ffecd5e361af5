using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Button = global::Android.Widget.Button;

namespace Ralmetra.Controls
{
	/// <summary>
	/// The button of one segment of the settings switch (SwitchButton's layouts); the switch sets its text, text
	/// size, tag and background.
	/// </summary>
	public class FontButton : Button
	{
		public FontButton(Context context) : base(context) { }

		public FontButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public FontButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected FontButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
