// Stand-in for Xamarin.Forms.Platform.Android's FormsEditText: the edit text the Forms entry and
// editor renderers use.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsEditText : EditText
	{
		public FormsEditText(Context context) : base(context)
		{
		}
	}
}
