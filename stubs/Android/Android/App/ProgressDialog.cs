// Stand-in for Mono.Android's Android.App.ProgressDialog: an alert dialog with a progress wheel; keeps whether its
// progress is indeterminate.
using Android.Content;

namespace Android.App
{
	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }

		public bool Indeterminate { get; set; }
	}
}
