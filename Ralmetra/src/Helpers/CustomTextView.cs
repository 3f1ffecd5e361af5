using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// Text view whose typeface comes from the XML fontName attribute, as CustomCheckBox's does.
	/// </summary>
	public class CustomTextView : TextView
	{
		protected string _fontName;

		public CustomTextView(Context context) : base(context)
		{
		}

		public CustomTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context, attrs);
		}

		public CustomTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context, attrs);
		}

		public CustomTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>Shows the text in the app's font of that name (as the fontName attribute does).</summary>
		public void SetFont(Context context, string fontName)
		{
			_fontName = fontName;
			SetTypeface(TypefaceManager.Get(fontName), TypefaceStyle.Normal);
		}

		private void Initialize(Context context, IAttributeSet attrs)
		{
			var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomTextView);
			_fontName = attrArray.GetString(Resource.Styleable.CustomTextView_fontName);
			attrArray.Recycle();
			SetTypeface(TypefaceManager.Get(_fontName), TypefaceStyle.Normal);
		}
	}
}
