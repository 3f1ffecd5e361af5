/*
 * Shows an indeterminate progress dialog that the user cannot dismiss: taps outside, cancel and
 * the Back key are all blocked. The title and message are saved to the instance state and read
 * back when the dialog is created again.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
	public class ProgressDialogFragment : global::Android.Support.V4.App.DialogFragment
	{
		protected const string TitleState = "title";
		protected const string MessageState = "message";

		protected string _msg;
		protected string _title;

		public ProgressDialogFragment()
			: base()
		{
		}

		public ProgressDialogFragment(string msg, string title = null)
			: base()
		{
			_msg = msg;
			_title = title;
		}

		public override View OnCreateView(LayoutInflater p0, ViewGroup p1, Bundle p2)
		{
			Dialog.SetCanceledOnTouchOutside(false);
			Dialog.SetCancelable(false);
			// Only Back is consumed; every other key stays unhandled and goes on to the dialog's
			// normal key handling.
			Dialog.KeyPress += (_, e) => { e.Handled = e.KeyCode == Keycode.Back; };

			return base.OnCreateView(p0, p1, p2);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// A fragment recreated by the system goes through the parameterless constructor, so
			// the saved values replace the fields it left null.
			if (null != savedInstanceState)
			{
				_title = savedInstanceState.GetString(TitleState);
				_msg = savedInstanceState.GetString(MessageState);
			}

			var progressDialog = new ProgressDialog(Activity);

			progressDialog.SetMessage(_msg);
			progressDialog.SetTitle(_title);
			progressDialog.Indeterminate = true;
			progressDialog.SetCancelable(false);

			return progressDialog;
		}

		public override void OnSaveInstanceState(Bundle instanceState)
		{
			instanceState.PutString(TitleState, _title);
			instanceState.PutString(MessageState, _msg);

			base.OnSaveInstanceState(instanceState);
		}
	}
}
