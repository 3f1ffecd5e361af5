/*
 * A CheckBox whose typeface is chosen by a fontName attribute in XML and looked up through
 * TypefaceManager when the view is built.
 */
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Ralmetra.Helpers;

namespace Ralmetra.Controls
{
	public class CustomCheckBox : global::Android.Widget.CheckBox
	{
		protected string _fontName;

		public CustomCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context, attrs);
		}

		public CustomCheckBox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context, attrs);
		}

		private void Initialize(Context context, IAttributeSet attrs)
		{
			var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomCheckBox);
			// Null when fontName is not set in the layout; the value is passed to
			// TypefaceManager.Get as it is.
			_fontName = attrArray.GetString(Resource.Styleable.CustomCheckBox_fontName);
			SetTypeface(TypefaceManager.Get(_fontName), TypefaceStyle.Normal);
		}
	}
}
