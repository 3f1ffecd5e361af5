// Stand-in for Xamarin.Google.Android.Material's TextInputLayout: a frame around a text field.
using Android.Content;

namespace Google.Android.Material.TextField
{
	public partial class TextInputLayout : global::Android.Widget.LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { }

		public global::Android.Widget.EditText EditText
		{
			get
			{
				for (var i = 0; i < ChildCount; i++)
				{
					if (GetChildAt(i) is global::Android.Widget.EditText editText)
					{
						return editText;
					}
				}

				return null;
			}
		}
	}
}
